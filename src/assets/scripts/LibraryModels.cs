/*
 * Converts imported .blend model assets into binary .mdl files and serves ModelInfo objects by
 * name with a cache. CreateLibrary scans Resources/ImportModels, picks each model's texture and
 * meshes, and saves the models that have geometry to Resources/Models. Lookup loads an .mdl on
 * first request and keeps the result. Init must run before Lookup because it creates the cache.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class LibraryModels: MonoBehaviour
{
	public static LibraryModels Library;
	
	private Hashtable library_hashtable;

	public LibraryModels()
	{
	}
	
	private void LoadLibrary()
	{
		// Only the first instance becomes the shared Library; later calls on other instances leave
		// it unchanged.
		if(Library==null) { Library = this; }
		CreateLibrary();
	}
	private void Awake()
	{
	}
	
	public void Init()
	{
		if(Library==null) { Library = this; }
		library_hashtable = new Hashtable();
	}
	
	public void CreateLibrary()
	{
		// Only .blend files are processed; the extension is stripped from the file name to give
		// the resource name, which is also used as the model name.
		string[] filenames = Directory.GetFiles(Application.dataPath + @"/Resources/ImportModels/");
		List<ModelInfo> list = new List<ModelInfo>();

		DebugExtensions.ClearLog();
		
		int i=0;
		foreach(string f in filenames) {
			
			if(!f.EndsWith(".blend")) { continue; }
			
			string name = Path.GetFileName(f);
			name = name.Replace(".blend", string.Empty);
			
			ModelInfo model = new ModelInfo(name);
			
			// The loaded prefab is instantiated as a child of this object so its renderer's
			// material can be read.
			GameObject g=Resources.Load<GameObject>("ImportModels/"+name);
			g = GameObject.Instantiate<GameObject>(g);
			g.transform.parent = this.transform;
			
			MeshRenderer r = g.GetComponent<MeshRenderer>();
			if(r!=null) {
				// The texture name comes from the material's main texture, or from the model name
				// when there is none.
				Material m = g.GetComponent<MeshRenderer>().sharedMaterial;
				if(m!=null && m.mainTexture!=null && m.mainTexture.name.Length > 0) {
					model.SetTexture(m.mainTexture.name);
				}
				else {
					model.SetTexture(name);
				}
			}
			else { // otherwise load the material resource
				Material m = Resources.Load<Material>("ImportModels/"+name);
				if(m!=null && m.mainTexture != null && m.mainTexture.name.Length > 0) {
					model.SetTexture(m.mainTexture.name);
				}
				else {
					model.SetTexture(name);
				}
			}
	
			Mesh[] meshes = Resources.LoadAll<Mesh>("ImportModels/"+name);
			foreach(Mesh m in meshes) {
				// A mesh named exactly like the model becomes the visible geometry; any mesh whose
				// name contains "collision" or "collider" becomes the collider.
				if(m.name == name) {
					model.SetGeometry(m);
					Debug.Log(name + ":geometry:" + m.name);
				}
				else if(m.name.Contains("collision") || m.name.Contains("collider")) {
					model.SetCollider(m);
					Debug.Log(name + ":collider:" + m.name);
				}
			}
			
			// Models without a matching geometry mesh are not saved.
			if(model.HasGeometry()) {
				model.Save(Application.dataPath + @"/Resources/Models/" + model.Name() + @".mdl");
				list.Add(model);
			}
			++i;
		}
		
		// check
		ModelInfo check = ModelInfo.Load(Application.dataPath + @"/Resources/Models/gear12.mdl");
		if(check!=null) { Debug.Log(check.Name()); }
	}
	
	public static ModelInfo Lookup(string name)
	{
		// A failed load stores null, and ContainsKey is still true for that name, so a missing or
		// out-of-date file is not retried and Lookup keeps returning null for it.
		if(Library.library_hashtable.ContainsKey(name)) {
			return (ModelInfo)Library.library_hashtable[name];
		}
		// not found so add it
		ModelInfo model = ModelInfo.Load (Application.dataPath + @"/Resources/Models/" + name + @".mdl");
		Library.library_hashtable.Add(name, model);
		return model;
	}
}
