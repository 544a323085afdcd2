/*
 * These tests check terrain sculpting against a live Game that has run one frame, with chunk (2,2)
 * of World.Singleton as input. The surface test builds a string from each geography function's
 * output, one character per elevation from the surface strata's base to the top of the world, and
 * matches it against a pattern. The cave test counts rock cells against other cells over a
 * chunk-sized cube for each cave strata. The last test regenerates every node of the chunk and
 * compares block ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Sculpt: the surface of each geography and the caves of each strata, on the world's own chunks.
public class TerrainTests
{
  /// <summary>
  /// Scans the strata library by index and returns the first entry whose geo matches. If none
  /// matches, it throws with the geo's name, so a missing strata fails the test with a readable
  /// message.
  /// </summary>
  static Strata StrataOf(Strata.GeoLogic geo)
  {
    for (int i = 0; i < LibraryStrata.LibrarySize(); i++)
      if (LibraryStrata.Lookup(i).geo == geo) return LibraryStrata.Lookup(i);
    throw new InvalidOperationException(geo.ToString());
  }

  [Fact]
  public void EachGeographyGivesAColumnOfStoneDirtGrassThenFoliageAndVoid()
  {
    using Game game = new Game();
    game.Frames(1);
    Chunk chunk = World.Singleton.GetChunk(2, 2);
    Strata surface = StrataOf(Strata.GeoLogic.Surface);
    var geographies = new Dictionary<string, Func<Vector3Int, int, Chunk, Strata, Sculpt.SurfaceInfo>>
    {
      { "Field", Sculpt.SurfaceField }, { "Hills", Sculpt.SurfaceHills }, { "Mountain", Sculpt.SurfaceMountain },
      { "Mesa", Sculpt.SurfaceMesa }, { "Spike", Sculpt.SurfaceSpike }, { "Crater", Sculpt.SurfaceCrater },
      { "Ravine", Sculpt.SurfaceRavine },
    };
    foreach (var geography in geographies)
    {
      StringBuilder column = new StringBuilder();
      // The local y is elevation modulo ChunkSize, which keeps it inside one chunk, while the
      // absolute elevation is passed on its own; only the first character of each SurfaceInfo's
      // ToString goes into the column.
      for (int elevation = surface.elevation_base; elevation < World.Singleton.top_of_world; elevation++)
        column.Append(geography.Value(new Vector3Int(0, elevation % Project.ChunkSize, 0), elevation, chunk, surface).ToString()[0]);
      // Each column must be one or more S, then exactly DDD, G and F, then at least one V. The key
      // is a prefix of both the pattern and the input, so a failure names the geography.
      Assert.Matches(new Regex("^" + geography.Key + ":S+DDDGFV+$"), geography.Key + ":" + column);
    }
  }

  [Fact]
  public void CaveStrataOpenSomeCellsAndKeepTheRestAsTheirRock()
  {
    using Game game = new Game();
    game.Frames(1);
    Chunk chunk = World.Singleton.GetChunk(2, 2);
    // Any cell a cave function returns other than the strata's own rock must be id 0, Water or
    // Lava.
    ushort[] fluids = { 0, LibraryBlocks.IdFromString("Water"), LibraryBlocks.IdFromString("Lava") };
    var caves = new Dictionary<Strata.GeoLogic, Func<Vector3Int, int, Chunk, Strata, ushort>>
    {
      { Strata.GeoLogic.Underworld, Sculpt.UnderworldCaves }, { Strata.GeoLogic.Anastomotic, Sculpt.AnastomoticCaves },
      { Strata.GeoLogic.Ramiform, Sculpt.RamiformCaves }, { Strata.GeoLogic.Spongework, Sculpt.SpongeworkCaves },
      { Strata.GeoLogic.Network, Sculpt.NetworkCaves },
    };
    foreach (var cave in caves)
    {
      Strata strata = StrataOf(cave.Key);
      int rock = 0, open = 0;
      Stepper step = new Stepper(Project.ChunkSize);
      while (step.Loop())
      {
        // The % operator binds before +, so y is folded into the strata's height above its base.
        // Mathf.Max(1, ...) keeps a zero height from dividing by zero; with height 0, every y maps
        // to elevation_base.
        int elevation = strata.elevation_base + step.y % Mathf.Max(1, strata.height);
        ushort id = cave.Value(new Vector3Int(step.x, step.y, step.z), elevation, chunk, strata);
        if (id == strata.block_id) rock++;
        else { Assert.Contains(id, fluids); open++; }
      }
      // The test passes only if at least one cell is open and rock outnumbers the open cells; the
      // message reports the counts.
      Assert.True(open > 0 && rock > open, cave.Key + ": " + open + " open of " + (open + rock));
    }
  }

  [Fact]
  public void ANodeGeneratedAgainGivesTheSameTerrain()
  {
    using Game game = new Game();
    game.Frames(1);
    Chunk chunk = World.Singleton.GetChunk(2, 2);
    for (int i = 0; i < Project.ChunkHeight; i++)
    {
      Node node = chunk.GetNode(i);
      Block[,,] first = node.GetAllBlocks();
      node.GenerateData();
      Block[,,] again = node.GetAllBlocks();
      Stepper step = new Stepper(Project.ChunkSize);
      while (step.Loop())
      {
        BlockType type = LibraryBlocks.Lookup(first[step.x, step.y, step.z].id);
        // Cells whose first block has Foliage geometry are left out of the comparison; every other
        // id must match after GenerateData.
        if (type.geometry != BlockType.Geometry.Foliage)
          Assert.Equal(first[step.x, step.y, step.z].id, again[step.x, step.y, step.z].id);
      }
    }
  }
}
