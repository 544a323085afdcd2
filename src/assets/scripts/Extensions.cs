using System.Globalization;
using UnityEngine;

namespace MyExtensions
{
}

public static class Vector2Extensions
{
  // The unit vector of a heading in degrees: (sin, cos).
  public static Vector2 FromAngle(float degrees)
  {
    float radians = degrees * Mathf.PI / 180f;
    return new Vector2(Mathf.Sin(radians), Mathf.Cos(radians));
  }

  // Reads what Vector2.ToString writes: "(1.00, 2.00)".
  public static Vector2 FromString(string text)
  {
    float[] v = Vector3Extensions.ParseFloats(text, 2);
    return new Vector2(v[0], v[1]);
  }
}

public static class Vector3Extensions
{
  // Reads what Vector3.ToString writes: "(1.00, 2.00, 3.00)".
  public static Vector3 FromString(string text)
  {
    float[] v = ParseFloats(text, 3);
    return new Vector3(v[0], v[1], v[2]);
  }

  internal static float[] ParseFloats(string text, int count)
  {
    string[] parts = text.Trim().TrimStart('(').TrimEnd(')').Split(',');
    float[] values = new float[count];
    for (int i = 0; i < count && i < parts.Length; i++)
      values[i] = float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
    return values;
  }

  // Turned a quarter to the right around the y axis.
  public static Vector3 TurnedRightY(this Vector3 v)
  {
    return new Vector3(v.z, v.y, -v.x);
  }

  // Blender is z up, Unity y up.
  public static Vector3 BlenderToUnity(this Vector3 v)
  {
    return new Vector3(v.x, v.z, v.y);
  }

  public static Vector4 BlenderToUnity(this Vector4 v)
  {
    return new Vector4(v.x, v.z, v.y, v.w);
  }
}

public static class BoundsExtensions
{
  // An empty box that the first Encapsulate takes over.
  public static Bounds Clear()
  {
    Bounds b = new Bounds();
    b.SetMinMax(Vector3.positiveInfinity, Vector3.negativeInfinity);
    return b;
  }

  // Draws the 12 edges of the box.
  public static void Render(this Bounds b, Color c)
  {
    Vector3 lo = b.min;
    Vector3 hi = b.max;
    for (int i = 0; i < 4; i++)
    {
      float x = (i & 1) == 0 ? lo.x : hi.x;
      float y = (i & 1) == 0 ? lo.y : hi.y;
      float z = (i & 2) == 0 ? lo.z : hi.z;
      float y2 = (i & 2) == 0 ? lo.y : hi.y;
      Debug.DrawLine(new Vector3(x, lo.y, z), new Vector3(x, hi.y, z), c);
      Debug.DrawLine(new Vector3(lo.x, y, z), new Vector3(hi.x, y, z), c);
      Debug.DrawLine(new Vector3(x, y2, lo.z), new Vector3(x, y2, hi.z), c);
    }
  }
}

public static class DebugExtensions
{
  public static void ClearLog()
  {
    Debug.ClearDeveloperConsole();
  }
}
