// Stand-in for Unity's engine assembly: meshes, renderers, colliders, lights, cameras and sound.
// No pixels are drawn and no sound is made: meshes are held, and each sound played prints "audio: NAME".
using System;

namespace UnityEngine.Rendering
{
  public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}

namespace UnityEngine.Events
{
  public delegate void UnityAction();
}

namespace UnityEngine
{
  public class Mesh : Object
  {
    Vector3[] _vertices = new Vector3[0];

    public Rendering.IndexFormat indexFormat { get; set; }
    public Vector3[] vertices
    {
      get { return _vertices; }
      set { _vertices = value ?? new Vector3[0]; RecalculateBounds(); }
    }
    public Vector3[] normals { get; set; } = new Vector3[0];
    public Vector4[] tangents { get; set; } = new Vector4[0];
    public Color[] colors { get; set; } = new Color[0];
    public Vector2[] uv { get; set; } = new Vector2[0];
    public Vector2[] uv2 { get; set; } = new Vector2[0];
    public int[] triangles { get; set; } = new int[0];
    public Bounds bounds { get; private set; }

    public void RecalculateBounds()
    {
      Bounds b = new Bounds();
      if (_vertices.Length > 0)
      {
        b.SetMinMax(_vertices[0], _vertices[0]);
        foreach (Vector3 v in _vertices) b.Encapsulate(v);
      }
      bounds = b;
    }
  }

  public class Texture : Object { }

  public class Material : Object
  {
    public Color color { get; set; } = Color.white;
    public Texture mainTexture { get; set; }
  }

  public class Font : Object
  {
    public Material material { get; set; } = new Material();
  }

  public class MeshFilter : Component
  {
    public Mesh mesh { get; set; }
    /// <summary>
    /// Unlike Unity, where reading mesh copies the shared mesh for this filter, both names here are
    /// one field.
    /// </summary>
    public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
  }

  public class Renderer : Component
  {
    public Material material { get; set; }
    /// <summary>
    /// Both names are one field here, while Unity's material getter makes a copy for this renderer.
    /// </summary>
    public Material sharedMaterial { get { return material; } set { material = value; } }
  }

  public class MeshRenderer : Renderer { }

  public class Collider : Component
  {
    public bool enabled { get; set; } = true;
  }

  public class BoxCollider : Collider
  {
    public Vector3 size { get; set; } = Vector3.one;
    public Vector3 center { get; set; }
  }

  public class MeshCollider : Collider
  {
    public Mesh sharedMesh { get; set; }
  }

  public class Light : Behaviour
  {
    public Color color { get; set; } = Color.white;
  }

  public class Camera : Behaviour
  {
    public static Camera main
    {
      get
      {
        // Any enabled camera counts here, while Unity looks only at cameras tagged MainCamera.
        foreach (Camera c in FindObjectsOfType<Camera>()) if (c.enabled) return c;
        return null;
      }
    }
  }

  public static class RenderSettings
  {
    public static Color ambientLight { get; set; }
    public static Color fogColor { get; set; }
    public static float fogEndDistance { get; set; }
  }

  public class AudioClip : Object { }

  public class AudioSource : Behaviour
  {
    public float pitch { get; set; } = 1f;
    public AudioClip clip { get; set; }
    public bool loop { get; set; }

    public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { Play(clip); }
    public void Play() { Play(clip); }

    static void Play(AudioClip clip)
    {
      if (clip != null) System.Console.WriteLine("audio: " + clip.name);
    }
  }
}
