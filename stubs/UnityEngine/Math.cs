// Stand-in for Unity's engine assembly: vectors, colours, Mathf, Bounds, Rect, ColorUtility.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
  public struct Vector2
  {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => new Vector2(0, 0);
    public float magnitude => (float)Math.Sqrt(x * x + y * y);
    public Vector2 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
    /// <summary>
    /// Compares exactly, unlike Unity, whose Vector2 == also counts vectors that differ by less
    /// than a small epsilon as equal.
    /// </summary>
    public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
    public override bool Equals(object o) => o is Vector2 v && v == this;
    public override int GetHashCode() => HashCode.Combine(x, y);
    public override string ToString() => Format.Of("({0:F2}, {1:F2})", x, y);
  }

  public struct Vector3
  {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 down => new Vector3(0, -1, 0);
    public static Vector3 right => new Vector3(1, 0, 0);
    public static Vector3 left => new Vector3(-1, 0, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);
    public static Vector3 back => new Vector3(0, 0, -1);
    public static Vector3 positiveInfinity => new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
    public static Vector3 negativeInfinity => new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
    public float this[int i]
    {
      // Any index other than 0 or 1 reads or writes z here, while Unity throws
      // IndexOutOfRangeException for an index outside 0..2.
      get { return i == 0 ? x : i == 1 ? y : z; }
      set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; }
    }
    public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
    public void Normalize() { this = normalized; }
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
    public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    /// <summary>
    /// Exact comparison, unlike Unity's Vector3 ==, which is approximate within a small epsilon.
    /// </summary>
    public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object o) => o is Vector3 v && v == this;
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => Format.Of("({0:F2}, {1:F2}, {2:F2})", x, y, z);
  }

  public struct Vector4
  {
    public float x, y, z, w;
    public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Vector4 zero => new Vector4(0, 0, 0, 0);
    public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0);
    public override string ToString() => Format.Of("({0:F2}, {1:F2}, {2:F2}, {3:F2})", x, y, z, w);
  }

  public struct Vector2Int
  {
    public int x, y;
    public Vector2Int(int x, int y) { this.x = x; this.y = y; }
    public static Vector2Int zero => new Vector2Int(0, 0);
    public static Vector2Int operator +(Vector2Int a, Vector2Int b) => new Vector2Int(a.x + b.x, a.y + b.y);
    public static Vector2Int operator *(Vector2Int a, int d) => new Vector2Int(a.x * d, a.y * d);
    public static bool operator ==(Vector2Int a, Vector2Int b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2Int a, Vector2Int b) => !(a == b);
    public override bool Equals(object o) => o is Vector2Int v && v == this;
    public override int GetHashCode() => HashCode.Combine(x, y);
    public override string ToString() => Format.Of("({0}, {1})", x, y);
  }

  public struct Vector3Int
  {
    public int x, y, z;
    public Vector3Int(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3Int zero => new Vector3Int(0, 0, 0);
    public static implicit operator Vector3(Vector3Int v) => new Vector3(v.x, v.y, v.z);
    public static Vector3Int FloorToInt(Vector3 v) => new Vector3Int(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y), Mathf.FloorToInt(v.z));
    public static Vector3Int operator +(Vector3Int a, Vector3Int b) => new Vector3Int(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3Int operator -(Vector3Int a, Vector3Int b) => new Vector3Int(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3Int operator *(Vector3Int a, int d) => new Vector3Int(a.x * d, a.y * d, a.z * d);
    public static Vector3Int operator /(Vector3Int a, int d) => new Vector3Int(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3Int a, Vector3Int b) => a.x == b.x && a.y == b.y && a.z == b.z;
    public static bool operator !=(Vector3Int a, Vector3Int b) => !(a == b);
    public override bool Equals(object o) => o is Vector3Int v && v == this;
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => Format.Of("({0}, {1}, {2})", x, y, z);
  }

  static class Format
  {
    public static string Of(string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
  }

  public struct Color
  {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new Color(1, 1, 1);
    public static Color black => new Color(0, 0, 0);
    public static Color grey => new Color(0.5f, 0.5f, 0.5f);
    public static Color red => new Color(1, 0, 0);
    public static Color green => new Color(0, 1, 0);
    public static Color yellow => new Color(1, 0.92f, 0.016f);
    public static Color cyan => new Color(0, 1, 1);
    public static Color clear => new Color(0, 0, 0, 0);
    public static Color Lerp(Color x, Color y, float t)
    {
      t = Mathf.Clamp01(t);
      return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
    }
    public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
    /// <summary>
    /// Exact per channel, whereas Unity compares colours approximately, like its vectors.
    /// </summary>
    public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
    public static bool operator !=(Color x, Color y) => !(x == y);
    public override bool Equals(object o) => o is Color c && c == this;
    public override int GetHashCode() => HashCode.Combine(r, g, b, a);
    public override string ToString() => Format.Of("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
  }

  public static class ColorUtility
  {
    static readonly Dictionary<string, string> Names = new Dictionary<string, string>
    {
      {"red", "#FF0000"}, {"cyan", "#00FFFF"}, {"blue", "#0000FF"}, {"darkblue", "#0000A0"},
      {"lightblue", "#ADD8E6"}, {"purple", "#800080"}, {"yellow", "#FFFF00"}, {"lime", "#00FF00"},
      {"fuchsia", "#FF00FF"}, {"white", "#FFFFFF"}, {"silver", "#C0C0C0"}, {"grey", "#808080"},
      {"black", "#000000"}, {"orange", "#FFA500"}, {"brown", "#A52A2A"}, {"maroon", "#800000"},
      {"green", "#008000"}, {"olive", "#808000"}, {"navy", "#000080"}, {"teal", "#008080"},
      {"aqua", "#00FFFF"}, {"magenta", "#FF00FF"},
    };

    public static bool TryParseHtmlString(string text, out Color color)
    {
      color = Color.clear;
      if (text == null) return false;
      text = text.Trim();
      if (Names.TryGetValue(text.ToLowerInvariant(), out string hex)) text = hex;
      if (!text.StartsWith("#")) return false;
      string digits = text.Substring(1);
      if (digits.Length == 3 || digits.Length == 4)
      {
        string wide = string.Empty;
        foreach (char ch in digits) wide += new string(ch, 2);
        digits = wide;
      }
      if (digits.Length == 6) digits += "FF";
      if (digits.Length != 8 || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
        return false;
      color = new Color((v >> 24 & 255) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
      return true;
    }
  }

  public static class Mathf
  {
    public const float PI = (float)Math.PI;
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float InverseLerp(float a, float b, float v) => a == b ? 0f : Clamp01((v - a) / (b - a));
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => Clamp(v, 0f, 1f);
    public static float Abs(float v) => Math.Abs(v);
    public static int Abs(int v) => Math.Abs(v);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static int Min(int a, int b) => Math.Min(a, b);
    public static float Max(float a, float b) => Math.Max(a, b);
    public static int Max(int a, int b) => Math.Max(a, b);
    public static float Floor(float v) => (float)Math.Floor(v);
    public static float Ceil(float v) => (float)Math.Ceiling(v);
    public static int FloorToInt(float v) => (int)Math.Floor(v);
    public static float Sqrt(float v) => (float)Math.Sqrt(v);
    public static float Sin(float v) => (float)Math.Sin(v);
    public static float Cos(float v) => (float)Math.Cos(v);

    // Gradient noise on a lattice: a gradient direction per lattice point from a shuffled table,
    // blended with a quintic fade. About 0..1, 0.5 on the lattice points.
    static readonly int[] Perm = MakePermutation();

    static int[] MakePermutation()
    {
      int[] p = new int[512];
      for (int i = 0; i < 256; i++) p[i] = i;
      uint state = 2463534242;
      for (int i = 255; i > 0; i--)
      {
        state ^= state << 13; state ^= state >> 17; state ^= state << 5;
        int j = (int)(state % (uint)(i + 1));
        (p[i], p[j]) = (p[j], p[i]);
      }
      for (int i = 0; i < 256; i++) p[256 + i] = p[i];
      return p;
    }

    static float Gradient(int hash, float x, float y)
    {
      switch (hash & 7)
      {
        case 0: return x + y;
        case 1: return -x + y;
        case 2: return x - y;
        case 3: return -x - y;
        case 4: return x;
        case 5: return -x;
        case 6: return y;
        default: return -y;
      }
    }

    static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);

    /// <summary>
    /// Gives values of its own from a fixed shuffled table, not Unity's, so the same inputs produce
    /// different noise than under Unity.
    /// </summary>
    public static float PerlinNoise(float x, float y)
    {
      double fx = Math.Floor(x), fy = Math.Floor(y);
      int xi = (int)((long)fx & 255), yi = (int)((long)fy & 255);
      float xf = (float)(x - fx), yf = (float)(y - fy);
      float u = Fade(xf), v = Fade(yf);
      int aa = Perm[Perm[xi] + yi], ab = Perm[Perm[xi] + yi + 1];
      int ba = Perm[Perm[xi + 1] + yi], bb = Perm[Perm[xi + 1] + yi + 1];
      float x1 = Gradient(aa, xf, yf) + (Gradient(ba, xf - 1, yf) - Gradient(aa, xf, yf)) * u;
      float x2 = Gradient(ab, xf, yf - 1) + (Gradient(bb, xf - 1, yf - 1) - Gradient(ab, xf, yf - 1)) * u;
      // Clamped to 0..1 here, while Unity's result can fall slightly below 0 or above 1.
      return Clamp01((x1 + (x2 - x1) * v) * 0.5f + 0.5f);
    }
  }

  public struct Rect
  {
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
  }

  public struct Bounds
  {
    Vector3 _min, _max;
    public Bounds(Vector3 center, Vector3 size) { _min = center - size / 2; _max = center + size / 2; }
    public Vector3 min => _min;
    public Vector3 max => _max;
    public Vector3 center => (_min + _max) / 2;
    public Vector3 size => _max - _min;
    public void SetMinMax(Vector3 min, Vector3 max) { _min = min; _max = max; }
    public void Encapsulate(Vector3 point) { _min = Vector3.Min(_min, point); _max = Vector3.Max(_max, point); }
    public void Expand(float amount) { _min -= Vector3.one * (amount / 2); _max += Vector3.one * (amount / 2); }
    public bool Intersects(Bounds o) =>
      _min.x <= o._max.x && _max.x >= o._min.x && _min.y <= o._max.y && _max.y >= o._min.y && _min.z <= o._max.z && _max.z >= o._min.z;
  }
}
