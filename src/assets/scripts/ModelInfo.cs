/*
 * Holds one model's render geometry, optional collision geometry and texture name, and stores them
 * in a binary .mdl file. Save writes the version, name, texture, model data, a collider flag and,
 * only when that flag is set, the collider data; Load reads the same sequence in the same order.
 * Load returns null for a missing file or a version that differs from Project.ModelFileVersion.
 * GenMesh data is built lazily with the texture's atlas UV.
 */
using UnityEngine;
using System.IO;
using MyExtensions;
public class ModelInfo
{
	private string _name;
	private string _texture;
	private Model _model;
	private Model _model_collision;
	/// <summary>
	/// Set only by SetGeometry and never stored in the file, so a ModelInfo returned by Load
	/// reports false.
	/// </summary>
	private bool _has_geometry;
	private bool _has_collider;

	private GenMesh _genmesh;
	private GenMesh _genmesh_collision;
	
	public ModelInfo(string name)
	{
		_name = name;
		_texture = "default";
		_has_geometry = false;
		_has_collider = false;
		_model = new Model();
		_model_collision = new Model();
	}
	
	public Mesh mesh { get; private set; }
	public Mesh collider { get; private set; }
	
	public string Name() { return _name; }
	public bool HasGeometry() { return _has_geometry; }
	public void SetTexture(string texture_name) { _texture = texture_name; }

	public static ModelInfo Load(string filename)
	{
		if(!File.Exists(filename)) { return null; }
		
		FileStream file = new System.IO.FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
		BinaryReader reader = new BinaryReader(file);
		
		int version = reader.ReadInt32();
		// Any version other than the current one is rejected rather than converted.
		if(version != Project.ModelFileVersion) { reader.Close(); return null; /* error */ }
				
		string name = reader.ReadString();
		ModelInfo model = new ModelInfo(name);
		model._texture = reader.ReadString();
		model._model.Load ( reader );
		model._has_collider = reader.ReadBoolean();
		if(model._has_collider) {
			model._model_collision.Load ( reader );
		}
		
		reader.Close();
		
		model._model.SetTexture (model._texture);
		model.mesh = model._model.GetMesh();
		if(model._has_collider) {
			model.collider = model._model_collision.GetMesh();
		} else {
			// Without a stored collider, the render mesh also serves as the collider.
			model.collider = model._model.GetMesh();
		}
		return model;
	}
	
	public void Save(string filename)
	{
		// FileMode.Create overwrites an existing file of the same name.
		FileStream file = new System.IO.FileStream(filename, FileMode.Create, FileAccess.Write);
		BinaryWriter writer = new BinaryWriter(file);
		
		writer.Write(Project.ModelFileVersion);
		writer.Write(_name);
		writer.Write(_texture);
		_model.Save(writer);
		writer.Write(_has_collider);
		if(_has_collider) {
			_model_collision.Save(writer);
		}
		
		writer.Close();
	}

	public void SetGeometry(Mesh m) {
		_model.SetGeometry(m.vertices, m.normals, m.tangents, m.colors, m.uv, m.triangles );
		_has_geometry = true;
	}
	public void SetCollider(Mesh m) {
		_model_collision.SetGeometry(m.vertices, m.normals, m.tangents, m.colors, m.uv, m.triangles );
		_has_collider = true;
	}
	
	/// <summary>
	/// Built once on first call; later changes to the texture do not rebuild it.
	/// </summary>
	public GenMesh GetMeshData()
	{
		if(_genmesh==null) {
			_genmesh = _model.GetGenMesh (LibraryAtlas.Lookup (_texture).Uv());
		}
		return _genmesh;
	}
	public GenMesh GetCollisionData()
	{
		if(_has_collider) {
			if(_genmesh_collision==null) {
				// The collider is given a fixed (0, 1) vector rather than the texture's atlas UV.
				_genmesh_collision = _model_collision.GetGenMesh (new Vector2(0.0f, 1.0f));
			}
			return _genmesh_collision;
		}
		return GetMeshData(); // no collider supplied, so return the genmesh
	}
	
	/// <summary>
	/// Builds both GenMesh objects at once, passing the texture's atlas UV to both.
	/// </summary>
	private void BuildModels()
	{
		Vector2 uv = LibraryAtlas.Lookup(_texture).Uv();

		_genmesh = _model.GetGenMesh(uv);
		if(_has_collider) {
			_genmesh_collision = _model_collision.GetGenMesh(uv);
		}
	}

}
