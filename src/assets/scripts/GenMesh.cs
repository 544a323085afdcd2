/*
 * Collects vertex attributes and quad indices in plain lists, which can be filled off the main
 * thread. CreateMesh then copies them into a Unity Mesh, and it must run on the main thread.
 * Vertices() gives the index of the next vertex, so PushQuad can refer to vertices just pushed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

// Mesh data built off the main thread; CreateMesh makes the Unity mesh on the main thread.
public class GenMesh
{
  public List<Vector3> _vert = new List<Vector3>();
  public List<Vector3> _normal = new List<Vector3>();
  public List<Vector4> _tangent = new List<Vector4>();
  public List<Color> _color = new List<Color>();
  public List<Vector2> _uv1 = new List<Vector2>();
  public List<Vector2> _uv2 = new List<Vector2>();
  public List<int> _triangle = new List<int>();

  public int Vertices()
  {
    return _vert.Count;
  }

  /// <summary>
  /// Adds one entry to each of the six attribute lists, so index i names the same vertex in all of
  /// them.
  /// </summary>
  public void PushVertex(Vector3 pos, Vector3 normal, Vector4 tangent, Vector2 uv, Vector2 atlas_uv, Color color)
  {
    _vert.Add(pos);
    _normal.Add(normal);
    _tangent.Add(tangent);
    _uv1.Add(uv);
    _uv2.Add(atlas_uv);
    _color.Add(color);
  }

  /// <summary>
  /// Two triangles share the a–c diagonal: PushQuad(4,5,6,7) appends 4,5,6 and 4,6,7, so the
  /// corners must go round the quad in order.
  /// </summary>
  public void PushQuad(int a, int b, int c, int d)
  {
    _triangle.AddRange(new int[] { a, b, c, a, c, d });
  }

  public Mesh CreateMesh()
  {
    Mesh mesh = new Mesh();
    // 32-bit indices lift the 65535-vertex cap of Unity's default 16-bit format.
    mesh.indexFormat = IndexFormat.UInt32;
    mesh.vertices = _vert.ToArray();
    mesh.normals = _normal.ToArray();
    mesh.tangents = _tangent.ToArray();
    mesh.colors = _color.ToArray();
    mesh.uv = _uv1.ToArray();
    mesh.uv2 = _uv2.ToArray();
    // Set after the vertices, because Unity checks each index against the vertex count already
    // set.
    mesh.triangles = _triangle.ToArray();
    return mesh;
  }
}
