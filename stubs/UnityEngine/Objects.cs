// Stand-in for Unity's engine assembly: the object model (Object, GameObject, Component, Transform),
// the scene's object list, messages sent by name, and the attributes the scripts use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  public class Object
  {
    internal bool destroyed;
    string _name = string.Empty;

    public virtual string name { get { return _name; } set { _name = value; } }

    // A destroyed object compares equal to null, as in Unity.
    public static bool operator ==(Object a, Object b)
    {
      bool a_null = a is null || a.destroyed;
      bool b_null = b is null || b.destroyed;
      if (a_null || b_null) return a_null && b_null;
      return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => o != null;
    public override bool Equals(object o) => o is Object other && this == other;
    public override int GetHashCode() => base.GetHashCode();

    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

    // The components (or objects) of type T on the active objects of the scene, in the order they were made.
    public static T[] FindObjectsOfType<T>() where T : Object
    {
      List<T> found = new List<T>();
      foreach (GameObject go in GameObject.scene.ToArray())
      {
        if (!go.activeInHierarchy) continue;
        if (go is T t) found.Add(t);
        foreach (Component c in go.components) if (c is T ct && !c.destroyed) found.Add(ct);
      }
      return found.ToArray();
    }

    public static T Instantiate<T>(T original) where T : Object
    {
      if (original is GameObject go)
      {
        GameObject copy = new GameObject(go.name + "(Clone)");
        foreach (Component c in go.components) if (!(c is Transform)) copy.AddComponent(c.GetType());
        return copy as T;
      }
      // A component is shallow-copied on its own here; Unity instead clones the component's whole
      // GameObject and returns the matching component on the clone.
      T clone = (T)original.MemberwiseClone();
      return clone;
    }

    public static void Destroy(Object obj)
    {
      if (obj is GameObject go)
      {
        foreach (Transform child in go.transform.children.ToArray()) Destroy(child.gameObject);
        // Destruction takes effect at once in this stub; Unity defers Destroy until the end of the
        // frame.
        foreach (Component c in go.components) c.destroyed = true;
        go.transform.parent = null;
        GameObject.scene.Remove(go);
      }
      else if (obj is Component comp)
      {
        comp.gameObject.components.Remove(comp);
      }
      if (obj != null) obj.destroyed = true;
    }
  }

  public sealed class GameObject : Object
  {
    internal static List<GameObject> scene = new List<GameObject>();
    internal List<Component> components = new List<Component>();
    bool _active = true;

    public GameObject() : this("New Game Object") { }

    public GameObject(string name)
    {
      this.name = name;
      transform = (Transform)AddComponent(typeof(Transform));
      scene.Add(this);
    }

    public Transform transform { get; private set; }
    public GameObject gameObject => this;
    public int layer { get; set; }
    public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
      _active = value;
      if (activeInHierarchy) AwakeAll();
    }

    void AwakeAll()
    {
      foreach (Component c in components.ToArray()) c.AwakeOnce();
      foreach (Transform child in transform.children.ToArray())
        if (child.gameObject.activeInHierarchy) child.gameObject.AwakeAll();
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
      foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
        if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
      Component c = (Component)Activator.CreateInstance(type);
      c.gameObject = this;
      components.Add(c);
      if (transform != null && activeInHierarchy) c.AwakeOnce();
      return c;
    }

    public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    // Unity's messages: a method of that name on the component's class, whatever its visibility.
    public void SendMessage(string methodName, object value = null)
    {
      foreach (Component c in components.ToArray()) c.SendMessage(methodName, value);
    }

    // The host's domain reload: a new, empty scene.
    public static void ClearScene() { scene = new List<GameObject>(); }
  }

  public class Component : Object
  {
    bool _awoken;
    static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
    public T GetComponent<T>() => gameObject.GetComponent<T>();

    internal void AwakeOnce()
    {
      if (_awoken) return;
      _awoken = true;
      SendMessage("Awake");
    }

    public void SendMessage(string methodName, object value = null)
    {
      MethodInfo m = Message(GetType(), methodName);
      // A missing method is skipped silently here; Unity's default SendMessage logs an error when
      // no receiver is found.
      if (m == null) return;
      try
      {
        m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
      }
      catch (TargetInvocationException e)
      {
        Debug.LogException(e.InnerException);
      }
    }

    static MethodInfo Message(Type type, string methodName)
    {
      lock (Messages)
      {
        if (!Messages.TryGetValue((type, methodName), out MethodInfo m))
        {
          for (Type t = type; t != null && m == null; t = t.BaseType)
            m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
              .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length <= 1);
          Messages[(type, methodName)] = m;
        }
        return m;
      }
    }
  }

  public class Behaviour : Component
  {
    public bool enabled { get; set; } = true;
    public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
  }

  public class MonoBehaviour : Behaviour { }

  public class Transform : Component, IEnumerable
  {
    Transform _parent;
    Vector3 _forward = Vector3.forward;
    internal List<Transform> children = new List<Transform>();

    /// <summary>
    /// The transform keeps only a world position and a forward vector, with no rotation, scale or
    /// local space, unlike Unity.
    /// </summary>
    public Vector3 position { get; set; }

    public Transform parent
    {
      get { return _parent; }
      set
      {
        _parent?.children.Remove(this);
        _parent = value;
        _parent?.children.Add(this);
      }
    }

    public Vector3 forward { get { return _forward; } set { _forward = value.normalized; } }
    public Vector3 right
    {
      get
      {
        Vector3 r = Vector3.Cross(Vector3.up, _forward);
        return r.magnitude > 1e-5f ? r.normalized : Vector3.right;
      }
    }

    public void LookAt(Vector3 target) { forward = target - position; }

    public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class RequireComponent : Attribute
  {
    public Type m_Type0;
    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class HideInInspector : Attribute { }

  public static class LayerMask
  {
    static readonly List<string> Layers = new List<string>
      { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };

    public static int NameToLayer(string layerName)
    {
      lock (Layers)
      {
        // An unknown name is added as a new layer here; Unity returns -1 for it.
        int i = Layers.IndexOf(layerName);
        if (i >= 0) return i;
        Layers.Add(layerName);
        return Layers.Count - 1;
      }
    }
  }
}
