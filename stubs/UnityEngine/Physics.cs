// Stand-in for Unity's engine assembly: the plain part of a physics engine. Rigidbodies integrate forces and
// gravity; a body's BoxCollider is pushed out of the triangles of the MeshColliders it meets (the world is
// axis-aligned quads), and the contacts are sent to the body's object as OnCollisionStay.
using System.Collections.Generic;

namespace UnityEngine
{
  public class Rigidbody : Component
  {
    internal Vector3 force;
    public Vector3 velocity { get; set; }
    public bool useGravity { get; set; } = true;
    public float mass { get; set; } = 1f;
    public void AddForce(Vector3 f) { force += f; }
  }

  public struct ContactPoint
  {
    public Vector3 normal { get; internal set; }
  }

  public class Collision
  {
    public ContactPoint[] contacts { get; internal set; }
  }

  public static class Physics
  {
    const float ContactDistance = 0.01f;
    const float Overlap = 1e-4f;

    public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

    public static void Simulate(float step)
    {
      MeshCollider[] colliders = Object.FindObjectsOfType<MeshCollider>();
      foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
      {
        // No drag, rotation or kinematic mode is applied; the force acts over the step like
        // Unity's default force mode.
        body.velocity += (body.force / body.mass + (body.useGravity ? gravity : Vector3.zero)) * step;
        body.force = Vector3.zero;
        body.transform.position += body.velocity * step;

        BoxCollider box = body.GetComponent<BoxCollider>();
        if (box == null || !box.enabled) continue;

        List<ContactPoint> contacts = new List<ContactPoint>();
        foreach (MeshCollider mc in colliders)
        {
          if (mc.enabled && mc.sharedMesh != null) Collide(body, box, mc, contacts);
        }
        // Only OnCollisionStay is sent, on every step with a contact, including the first; Unity
        // also sends OnCollisionEnter and OnCollisionExit.
        if (contacts.Count > 0)
          body.gameObject.SendMessage("OnCollisionStay", new Collision { contacts = contacts.ToArray() });
      }
    }

    static Bounds BoxBounds(BoxCollider box) => new Bounds(box.transform.position + box.center, box.size);

    static void Collide(Rigidbody body, BoxCollider box, MeshCollider mc, List<ContactPoint> contacts)
    {
      Mesh mesh = mc.sharedMesh;
      Vector3 offset = mc.transform.position;
      Bounds mesh_bounds = new Bounds();
      mesh_bounds.SetMinMax(mesh.bounds.min + offset, mesh.bounds.max + offset);
      Bounds reach = BoxBounds(box);
      reach.Expand(ContactDistance * 2);
      if (mesh.vertices.Length == 0 || !mesh_bounds.Intersects(reach)) return;

      Vector3[] verts = mesh.vertices;
      int[] tris = mesh.triangles;
      for (int t = 0; t + 2 < tris.Length; t += 3)
      {
        Vector3 a = verts[tris[t]] + offset, b = verts[tris[t + 1]] + offset, c = verts[tris[t + 2]] + offset;
        Vector3 n = tris[t] < mesh.normals.Length ? mesh.normals[tris[t]] : Vector3.Cross(b - a, c - a).normalized;
        int axis = Mathf.Abs(n.x) >= Mathf.Abs(n.y) && Mathf.Abs(n.x) >= Mathf.Abs(n.z) ? 0 : Mathf.Abs(n.y) >= Mathf.Abs(n.z) ? 1 : 2;
        float sign = n[axis] >= 0 ? 1f : -1f;
        Vector3 tri_min = Vector3.Min(a, Vector3.Min(b, c)), tri_max = Vector3.Max(a, Vector3.Max(b, c));

        Bounds bb = BoxBounds(box);
        bool overlaps = true;
        for (int i = 0; i < 3; i++)
        {
          if (i == axis) continue;
          if (bb.min[i] >= tri_max[i] - Overlap || bb.max[i] <= tri_min[i] + Overlap) overlaps = false;
        }
        if (!overlaps) continue;

        float plane = a[axis];
        if ((bb.center[axis] - plane) * sign <= 0) continue;   // behind the face
        float depth = sign > 0 ? plane - bb.min[axis] : bb.max[axis] - plane;
        if (depth > 0)
        {
          Vector3 p = body.transform.position;
          p[axis] += sign * depth;
          body.transform.position = p;
          Vector3 v = body.velocity;
          if (v[axis] * sign < 0) { v[axis] = 0; body.velocity = v; }
        }
        if (depth > -ContactDistance)
          contacts.Add(new ContactPoint { normal = n });
      }
    }
  }
}
