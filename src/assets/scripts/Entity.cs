/*
 * Places a model-based object at the centre of a block cell under its owning Node, with the Unity
 * mesh components the class requires. Init can be called again to reuse the same Entity. The
 * model's mesh, collider and atlas material are looked up again only when the model name changes.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshCollider))]
public class Entity : MonoBehaviour
{
  public string model_name { get; private set; }
  public Node parent { get; private set; }
  public Vector3Int coord { get; private set; }
  public Vector3 origin { get; private set; }
  public Mesh mesh { get; private set; }

  public void Init(Node parent_in, string model_in, Vector3Int world_coord)
  {
    parent = parent_in;
    coord = world_coord;
    gameObject.SetActive(true);
    // The half-unit offset on x and z centres the entity on its block cell; y stays on the cell
    // floor.
    origin = world_coord + new Vector3(0.5f, 0f, 0.5f);
    transform.position = origin;
    transform.parent = parent.transform;
    // Skipping the lookup for an unchanged model makes reuse cheap. On the first call model_name
    // is null, so any non-null model loads.
    if(model_in != model_name)
    {
      model_name = model_in;
      name = model_name;
      MeshFilter filter = GetComponent<MeshFilter>();
      MeshRenderer renderer = GetComponent<MeshRenderer>();
      MeshCollider collider = GetComponent<MeshCollider>();
      renderer.material = LibraryAtlas.Singleton.AtlasMaterial; 
      ModelInfo info = LibraryModels.Lookup(model_name);
      mesh = info.mesh;
      filter.sharedMesh = mesh;
      collider.sharedMesh = info.collider;
    }
    // Initialize an Entity with a material, mesh, and collider.
  }
  
}
