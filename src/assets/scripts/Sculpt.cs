using UnityEngine;

// The terrain: the caves of each strata, and the surface of each geography.
// Everything comes from noise of a block's world position and the chunk's columns,
// so a seed and a position always give the same block.
public static class Sculpt
{
  public enum SurfaceInfo
  {
    Void,
    Dirt,
    Stone,
    Grass,
    Water,
    Foliage,
  }

  // Blocks of dirt under the grass.
  public static int DirtDepth = 3;

  // ============================================================================
  // Noise
  // ============================================================================
  private static Vector3 WorldPosition(Vector3Int pos, int elevation, Chunk chunk)
  {
    Vector3 origin = chunk.transform.position;
    return new Vector3(origin.x + pos.x, elevation, origin.z + pos.z);
  }

  // Perlin noise on the three pairs of axes, about 0..1 (most of it near 0.5).
  private static float Noise(Vector3 p, float scale, float offset)
  {
    float seed = (World.Singleton.Seed % 1000) * 0.37f + offset;
    float x = p.x * scale + seed;
    float y = p.y * scale + seed;
    float z = p.z * scale + seed;
    return (Mathf.PerlinNoise(x, y) + Mathf.PerlinNoise(y, z) + Mathf.PerlinNoise(z, x)) / 3f;
  }

  // Pockets where the noise is high, their lower half filled with the fluid, the rest the strata's rock.
  private static ushort FluidPockets(Vector3Int pos, int elevation, Chunk chunk, Strata strata,
    float scale, float offset, float threshold, string fluid)
  {
    if (Noise(WorldPosition(pos, elevation, chunk), scale, offset) <= threshold)
      return strata.block_id;

    if (elevation < strata.elevation_base + strata.height / 2)
      return LibraryBlocks.IdFromString(fluid);

    return 0;
  }

  // ============================================================================
  // Caves
  // ============================================================================

  // Mineral deposits on bedrock: pockets of lava low down, open above.
  public static ushort UnderworldCaves(Vector3Int pos, int elevation, Chunk chunk, Strata strata)
  {
    return FluidPockets(pos, elevation, chunk, strata, 0.09f, 11f, 0.6f, "Lava");
  }

  // Organic caves: braided tunnels where two noise surfaces cross.
  public static ushort AnastomoticCaves(Vector3Int pos, int elevation, Chunk chunk, Strata strata)
  {
    Vector3 p = WorldPosition(pos, elevation, chunk);
    if (Mathf.Abs(Noise(p, 0.05f, 23f) - 0.5f) < 0.03f && Mathf.Abs(Noise(p, 0.05f, 57f) - 0.5f) < 0.05f)
      return 0;
    return strata.block_id;
  }

  // Mycelium network: branches that thicken with the column's noise, with caves above and below.
  public static ushort RamiformCaves(Vector3Int pos, int elevation, Chunk chunk, Strata strata)
  {
    Column column = chunk.column[pos.x, pos.z];
    float n = Noise(WorldPosition(pos, elevation, chunk), 0.07f, 31f);
    if (Mathf.Abs(n - 0.5f) < 0.004f + 0.012f * column.noise_low)
      return 0;
    return strata.block_id;
  }

  // Hollow sponge caves, filled with water.
  public static ushort SpongeworkCaves(Vector3Int pos, int elevation, Chunk chunk, Strata strata)
  {
    return FluidPockets(pos, elevation, chunk, strata, 0.12f, 43f, 0.58f, "Water");
  }

  // Veins: thin cracks through the rock.
  public static ushort NetworkCaves(Vector3Int pos, int elevation, Chunk chunk, Strata strata)
  {
    float n = Noise(WorldPosition(pos, elevation, chunk), 0.04f, 71f);
    if (Mathf.Abs(n - 0.5f) < 0.006f)
      return 0;
    return strata.block_id;
  }

  // ============================================================================
  // Surface
  // ============================================================================

  // The block at this elevation of a column whose ground lies relief blocks above the surface level.
  private static SurfaceInfo Surface(int elevation, float relief, Strata strata)
  {
    int level = strata.elevation_base + strata.height / 4;
    int water = level - 3;
    int ground = level + Mathf.FloorToInt(relief);

    if (elevation > ground)
    {
      if (elevation <= water)
        return SurfaceInfo.Water;
      if (elevation == ground + 1)
        return SurfaceInfo.Foliage;
      return SurfaceInfo.Void;
    }

    if (elevation == ground)
      return ground < water ? SurfaceInfo.Dirt : SurfaceInfo.Grass;

    if (elevation >= ground - DirtDepth)
      return SurfaceInfo.Dirt;

    return SurfaceInfo.Stone;
  }

  // Gentle field.
  public static SurfaceInfo SurfaceField(Vector3Int pos, int elevation, Chunk chunk, Strata strata)
  {
    Column c = chunk.column[pos.x, pos.z];
    return Surface(elevation, (c.noise_med - 0.5f) * 6f * c.biome_strength, strata);
  }

  // Rounded hills.
  public static SurfaceInfo SurfaceHills(Vector3Int pos, int elevation, Chunk chunk, Strata strata)
  {
    Column c = chunk.column[pos.x, pos.z];
    return Surface(elevation, c.noise_med * c.noise_med * 24f * c.biome_strength, strata);
  }

  // High mountains.
  public static SurfaceInfo SurfaceMountain(Vector3Int pos, int elevation, Chunk chunk, Strata strata)
  {
    Column c = chunk.column[pos.x, pos.z];
    return Surface(elevation, (c.noise_low * c.noise_low * 60f + c.noise_high * 6f) * c.biome_strength, strata);
  }

  // Flat-topped, terraced mesa.
  public static SurfaceInfo SurfaceMesa(Vector3Int pos, int elevation, Chunk chunk, Strata strata)
  {
    Column c = chunk.column[pos.x, pos.z];
    float terrace = Mathf.Floor(Mathf.Clamp01((c.noise_low - 0.35f) * 4f) * 4f);
    return Surface(elevation, terrace * 6f * c.biome_strength, strata);
  }

  // Sharp spikes.
  public static SurfaceInfo SurfaceSpike(Vector3Int pos, int elevation, Chunk chunk, Strata strata)
  {
    Column c = chunk.column[pos.x, pos.z];
    float spike = c.noise_high > 0.7f ? (c.noise_high - 0.7f) * 150f : 0f;
    return Surface(elevation, (spike + (c.noise_med - 0.5f) * 4f) * c.biome_strength, strata);
  }

  // A bowl-shaped crater in the middle of the chunk, with a rim.
  public static SurfaceInfo SurfaceCrater(Vector3Int pos, int elevation, Chunk chunk, Strata strata)
  {
    Column c = chunk.column[pos.x, pos.z];
    float half = Project.ChunkSize / 2f - 0.5f;
    float dx = pos.x - half;
    float dz = pos.z - half;
    float d = Mathf.Sqrt(dx * dx + dz * dz) / (half - 1f);
    float bowl = d < 1f ? d * d * 18f - 14f : Mathf.Max(0f, 4f - (d - 1f) * 8f);
    return Surface(elevation, bowl * c.biome_strength, strata);
  }

  // A ravine cut through the chunk, winding with the noise.
  public static SurfaceInfo SurfaceRavine(Vector3Int pos, int elevation, Chunk chunk, Strata strata)
  {
    Column c = chunk.column[pos.x, pos.z];
    float center = Project.ChunkSize / 2f + (c.noise_low - 0.5f) * 16f;
    float dx = Mathf.Abs(pos.x - center);
    float cut = dx < 5f ? -(5f - dx) * 4f : (c.noise_med - 0.5f) * 6f;
    return Surface(elevation, cut * c.biome_strength, strata);
  }
}
