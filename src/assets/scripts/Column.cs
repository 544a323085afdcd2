using UnityEngine;

/// <summary>
/// Per-column terrain data. A failed World.GetColumn returns this type zero-filled.
/// </summary>
public struct Column
{
  public Color foliage_color;

  // Highest and lowest block in the column.
  public int highest_block;
  public int lowest_block;

  // Multiple layers.
  public float noise_high;
  public float noise_med;
  public float noise_low;
  public float noise_lowest;

  // Something additive.
  public float noise_random;

  public float biome_strength;
}
