using UnityEngine;

// An integer box of grid cells; a new box is empty.
public class Bbox
{
  public bool empty { get; private set; } = true;
  public Vector3Int min { get; private set; }
  public Vector3Int max { get; private set; }

  public void Encapsulate(Vector3Int p)
  {
    if (empty)
    {
      min = p;
      max = p;
      empty = false;
      return;
    }

    min = new Vector3Int(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
    max = new Vector3Int(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
  }
}
