// Stand-in for the Unity player: builds the game's scene as a designer placed it, runs its frames
// (Start, FixedUpdate, Physics.Simulate, Update, OnGUI) and takes the typed commands of the player.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace UnityPlayer
{
  public static class Host
  {
    // The soundscape clips that the strata name, as placed on LibrarySounds.
    static readonly string[] Soundscapes =
      { "ambience_underworld", "ambience_deep", "ambience_roots", "ambience_drips", "ambience_veins", "ambience_surface" };

    static HashSet<MonoBehaviour> _started = new HashSet<MonoBehaviour>();
    static List<string> _pressed = new List<string>();
    static bool _loaded;

    // Loads the scene from the project at projectPath (the working directory; Application.dataPath is its assets).
    public static void Load(string projectPath, bool editor)
    {
      if (_loaded)
        Quit();
      Directory.SetCurrentDirectory(projectPath);
      Application.dataPath = Path.Combine(Directory.GetCurrentDirectory(), "assets");
      Application.isPlaying = !editor;
      DomainReload();
      BuildScene();
      _loaded = true;
    }

    static Dictionary<FieldInfo, object> _initial_statics;

    // As Unity does on entering play mode: the game's static state starts anew (as it was when first loaded),
    // and so does the engine's.
    static void DomainReload()
    {
      if (_initial_statics == null)
      {
        _initial_statics = new Dictionary<FieldInfo, object>();
        foreach (Type t in typeof(World).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
          foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            if (!f.IsLiteral && !f.IsInitOnly)
              _initial_statics[f] = f.GetValue(null);
      }
      // Unlike a Unity domain reload, which runs static initializers again, this sets back the
      // values first recorded. A static of reference type gets the same object back, with whatever
      // that object holds now. Readonly statics are skipped, so a readonly static collection keeps
      // its contents across loads.
      foreach (KeyValuePair<FieldInfo, object> field in _initial_statics)
        field.Key.SetValue(null, field.Value);
      GameObject.ClearScene();
      Input.Reset();
      Time.time = 0f;
      UnityEngine.Event.current = new UnityEngine.Event();
      _started = new HashSet<MonoBehaviour>();
      _pressed.Clear();
    }

    static GameObject Inactive(string name)
    {
      GameObject go = new GameObject(name);
      go.SetActive(false);
      return go;
    }

    static void BuildScene()
    {
      List<GameObject> scene = new List<GameObject>();

      GameObject camera = Inactive("Main Camera");
      camera.AddComponent<Camera>();
      scene.Add(camera);

      GameObject sun = Inactive("Sun");
      Light sun_light = sun.AddComponent<Light>();
      scene.Add(sun);

      GameObject world_object = Inactive("World");
      World world = world_object.AddComponent<World>();
      world.Seed = 1234;
      world.ChunkGridPlay = 5;
      world.WorldContainer = new GameObject("WorldContainer");
      world.PoolContainer = new GameObject("PoolContainer");
      world_object.GetComponent<Environment>().Sun = sun_light;
      scene.Add(world_object);

      GameObject libraries = Inactive("Libraries");
      libraries.AddComponent<Console>();
      libraries.AddComponent<LibraryAtlas>().AtlasMaterial = new Material { name = "Atlas" };
      libraries.AddComponent<LibraryModels>();
      libraries.AddComponent<LibraryBlocks>();
      libraries.AddComponent<LibraryBiomes>();
      libraries.AddComponent<LibraryStrata>();
      libraries.AddComponent<LibrarySounds>().Sounds = Soundscapes
        .Select(s => new SoundEntry { name = s, clip = Resources.Load<AudioClip>("Sounds/" + s) }).ToArray();
      libraries.AddComponent<PolyBuilder>();
      libraries.AddComponent<Rando>();
      libraries.AddComponent<Hud>();
      scene.Add(libraries);

      GameObject player_object = Inactive("Player");
      global::Player player = player_object.AddComponent<global::Player>();
      BoxCollider box = player_object.GetComponent<BoxCollider>();
      box.size = new Vector3(0.6f, 1.8f, 0.6f);
      box.center = new Vector3(0f, 0.9f, 0f);
      player_object.GetComponent<Rigidbody>().mass = 0.1f;
      player.MovementSpeed = 4f;
      player.sfx_landing = Resources.Load<AudioClip>("Sounds/landing");
      GameObject flashlight = new GameObject("Flashlight");
      flashlight.transform.parent = player_object.transform;
      player.Flashlight = flashlight.AddComponent<Light>();
      scene.Add(player_object);

      GameObject probe = Inactive("BuildProbe");
      probe.AddComponent<AudioSource>();
      probe.AddComponent<BuildProbe>();
      scene.Add(probe);

      foreach (GameObject go in scene)
        go.SetActive(true);
    }

    static MonoBehaviour[] Live()
    {
      return UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToArray();
    }

    static void Send(string message)
    {
      foreach (MonoBehaviour b in Live())
        if (_started.Contains(b) && b.isActiveAndEnabled)
          b.SendMessage(message);
    }

    // One frame of the game.
    public static void Frame()
    {
      // Every frame here lasts exactly fixedDeltaTime and runs one FixedUpdate, while the Unity
      // player measures deltaTime and may run none or several FixedUpdate steps in a frame.
      Time.deltaTime = Time.fixedDeltaTime;
      Time.time += Time.deltaTime;
      Input.BeginFrame();

      foreach (MonoBehaviour b in Live())
        if (_started.Add(b))
          b.SendMessage("Start");

      Send("FixedUpdate");
      Physics.Simulate(Time.fixedDeltaTime);
      Send("Update");

      GUI.BeginFrame();
      // OnGUI runs once a frame here, while Unity calls it once for each GUI event, such as layout
      // and repaint; no LateUpdate is sent either.
      Send("OnGUI");
      GUI.EndFrame();

      foreach (string name in _pressed)
        Input.SetHeld(name, false);
      _pressed.Clear();
      Input.inputString = string.Empty;
      UnityEngine.Event.current = new UnityEngine.Event();
    }

    public static void Frames(int count)
    {
      for (int i = 0; i < count; i++)
        Frame();
    }

    // As the Unity player runs them: each frame takes its 0.02 s of wall-clock time (a longer one is not waited for).
    static void RealTimeFrames(int count)
    {
      for (int i = 0; i < count; i++)
      {
        System.Diagnostics.Stopwatch frame = System.Diagnostics.Stopwatch.StartNew();
        Frame();
        TimeSpan left = TimeSpan.FromSeconds(Time.fixedDeltaTime) - frame.Elapsed;
        if (left > TimeSpan.Zero)
          Thread.Sleep(left);
      }
    }

    // Held for the next frame only, and the key event that OnGUI sees.
    public static void Press(string name)
    {
      Input.SetHeld(name, true);
      _pressed.Add(name);
      KeyCode key;
      if (Enum.TryParse(name, out key))
        UnityEngine.Event.current = new UnityEngine.Event { isKey = true, keyCode = key };
    }

    // OnApplicationQuit to every component.
    public static void Quit()
    {
      if (!_loaded)
        return;
      _loaded = false;
      foreach (MonoBehaviour b in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        b.SendMessage("OnApplicationQuit");
    }

    // One typed command; false when it quits.
    public static bool Command(string line, TextWriter output)
    {
      string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
      if (words.Length == 0)
        return true;
      string rest = string.Join(" ", words.Skip(1));
      switch (words[0])
      {
        case "frames":
          RealTimeFrames(int.Parse(rest));
          break;
        case "axis":
          Input.SetAxis(string.Join(" ", words.Skip(1).Take(words.Length - 2)),
            float.Parse(words[words.Length - 1], System.Globalization.CultureInfo.InvariantCulture));
          break;
        case "hold":
          Input.SetHeld(rest, true);
          break;
        case "release":
          Input.SetHeld(rest, false);
          break;
        case "press":
          Press(rest);
          break;
        case "type":
          Input.inputString = line.Trim().Substring(5);
          break;
        case "screen":
          foreach (string text in GUI.Lines)
            output.WriteLine(text);
          break;
        case "call":
          Call(words[1], words[2], output);
          break;
        case "quit":
          Quit();
          return false;
        default:
          output.WriteLine("unknown command: " + words[0]);
          break;
      }
      return true;
    }

    // A public method without arguments on the scene's component, as the editor's inspector calls it.
    static void Call(string component, string method, TextWriter output)
    {
      Component target = UnityEngine.Object.FindObjectsOfType<Component>().FirstOrDefault(c => c.GetType().Name == component);
      MethodInfo m = target?.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes);
      if (m == null)
      {
        output.WriteLine("no " + component + "." + method);
        return;
      }
      try
      {
        m.Invoke(target, null);
      }
      catch (TargetInvocationException e)
      {
        Debug.LogException(e.InnerException);
      }
    }
  }
}
