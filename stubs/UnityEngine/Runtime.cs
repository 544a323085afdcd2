// Stand-in for Unity's engine assembly: Input, Time, Application, Resources, Debug, Screen, GUI and Event.
// The host (stubs/UnityPlayer) sets the input and the clock; what GUI draws in a frame is kept as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
  public enum KeyCode
  {
    None, Return, Escape, BackQuote, F, I, Mouse0, Mouse1, Mouse2,
  }

  public static class Input
  {
    static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
    static HashSet<string> _held = new HashSet<string>();
    static HashSet<string> _down = new HashSet<string>();
    static HashSet<string> _held_last = new HashSet<string>();

    public static string inputString { get; set; } = string.Empty;

    public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out float v) ? v : 0f;
    public static bool GetButton(string buttonName) => _held.Contains(buttonName);
    public static bool GetButtonDown(string buttonName) => _down.Contains(buttonName);
    public static bool GetKeyDown(KeyCode key) => _down.Contains(key.ToString());
    public static bool GetMouseButtonDown(int button) => _down.Contains("Mouse" + button);

    // Host side: an axis keeps its value until changed; a button or key (KeyCode name) is held until released,
    // and once released it was not held in the last frame either, so holding it again is down.
    public static void SetAxis(string axisName, float value) { Axes[axisName] = value; }
    public static void SetHeld(string name, bool held)
    {
      if (held)
        _held.Add(name);
      else
      {
        _held.Remove(name);
        _held_last.Remove(name);
      }
    }

    // Host side, at the start of a frame: Down is true on the first frame a name is held.
    public static void BeginFrame()
    {
      _down = new HashSet<string>(_held.Except(_held_last));
      _held_last = new HashSet<string>(_held);
    }

    public static void Reset()
    {
      Axes.Clear();
      _held.Clear();
      _down.Clear();
      _held_last.Clear();
      inputString = string.Empty;
    }
  }

  public static class Time
  {
    public static float time { get; set; }
    public static float deltaTime { get; set; } = 0.02f;
    public static float fixedDeltaTime { get; set; } = 0.02f;
  }

  public static class Application
  {
    public static string dataPath { get; set; } = "assets";
    public static string persistentDataPath { get; set; } =
      Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config/unity3d/DefaultCompany/Games");
    public static bool isPlaying { get; set; } = true;
    public static int targetFrameRate { get; set; } = -1;
  }

  public static class Resources
  {
    // A file <dataPath>/Resources/<path>.<any extension>, compared without case, gives a new blank asset named
    // after the file: the stand-in imports no art.
    static string Find(string path)
    {
      string full = Path.Combine(Application.dataPath, "Resources", path);
      string dir = Path.GetDirectoryName(full);
      string stem = Path.GetFileName(full);
      string real_dir = FindDirectory(dir);
      if (real_dir == null) return null;
      return Directory.GetFiles(real_dir)
        .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase));
    }

    static string FindDirectory(string dir)
    {
      if (Directory.Exists(dir)) return dir;
      string parent = Path.GetDirectoryName(dir);
      if (string.IsNullOrEmpty(parent) || parent == dir) return null;
      string real_parent = FindDirectory(parent);
      if (real_parent == null) return null;
      return Directory.GetDirectories(real_parent)
        .FirstOrDefault(d => string.Equals(Path.GetFileName(d), Path.GetFileName(dir), StringComparison.OrdinalIgnoreCase));
    }

    public static T Load<T>(string path) where T : Object
    {
      string file = Find(path);
      if (file == null) return null;
      T asset;
      if (typeof(T) == typeof(GameObject))
      {
        GameObject go = new GameObject();
        GameObject.scene.Remove(go);
        asset = go as T;
      }
      else asset = (T)Activator.CreateInstance(typeof(T));
      asset.name = Path.GetFileNameWithoutExtension(file);
      return asset;
    }

    public static T[] LoadAll<T>(string path) where T : Object
    {
      T asset = Load<T>(path);
      return asset == null ? new T[0] : new[] { asset };
    }
  }

  public static class Debug
  {
    public static void Log(object message) { System.Console.WriteLine(message); }
    public static void LogException(Exception e) { System.Console.Error.WriteLine(e); }
    public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    public static void ClearDeveloperConsole() { }
  }

  public static class Screen
  {
    public static int width { get; set; } = 1280;
    public static int height { get; set; } = 720;
  }

  public class GUIStyleState
  {
    public Color textColor { get; set; } = Color.black;
  }

  public class GUIStyle
  {
    public bool richText { get; set; }
    public Font font { get; set; }
    public GUIStyleState normal { get; set; } = new GUIStyleState();
    public float lineHeight { get; set; } = 16f;
  }

  public class Event
  {
    public static Event current { get; set; } = new Event();
    public bool isKey { get; set; }
    public KeyCode keyCode { get; set; }
  }

  public static class GUI
  {
    static List<(float y, string text)> _drawn = new List<(float, string)>();

    // The text drawn in the last frame, top to bottom.
    public static string[] Lines { get; private set; } = new string[0];

    static void Draw(Rect position, string text)
    {
      if (!string.IsNullOrEmpty(text)) _drawn.Add((position.y, text));
    }

    public static void Box(Rect position, string text) { Draw(position, text); }
    public static void Label(Rect position, string text, GUIStyle style) { Draw(position, text); }

    public static string TextField(Rect position, string text)
    {
      text += Input.inputString;
      Draw(position, "> " + text);
      return text;
    }

    public static void SetNextControlName(string name) { }
    public static void FocusControl(string name) { }

    // Host side: frames of GUI text.
    public static void BeginFrame() { _drawn = new List<(float, string)>(); }
    public static void EndFrame() { Lines = _drawn.OrderBy(d => d.y).Select(d => d.text).ToArray(); }
  }
}
