using UnityEngine;

// The game's one seeded random generator; locked, as the streaming thread uses it too.
public class Rando : MonoBehaviour
{
  private static System.Random _random = new System.Random();
  private static readonly object _lock = new object();

  public void Init(int seed)
  {
    lock (_lock)
    {
      _random = new System.Random(seed);
    }
  }

  // max excluded
  public static int Range(int min, int max)
  {
    lock (_lock)
    {
      return _random.Next(min, max);
    }
  }

  public static float Rangef(float min, float max)
  {
    return min + (max - min) * Sample();
  }

  // 0..1
  public static float Sample()
  {
    lock (_lock)
    {
      return (float)_random.NextDouble();
    }
  }
}
