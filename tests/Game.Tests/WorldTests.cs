/*
 * These tests check the libraries' loaded data and the world's block access. The first test runs
 * its loading frame under a German culture and then checks block inheritance, the last block id,
 * foliage and biome values, and that the strata stack without gaps. The second test checks that
 * reads outside the world give id 0. It also checks that clearing a block on a node's lowest layer
 * adds four vertices to the mesh of the node below. Finally, emptying a node of its only block
 * must clear its mesh and collider and destroy the mesh it replaced.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules the jobs rest on: the libraries' catalogs, and the world's block access and rebuilds.
public class WorldTests
{
  [Fact]
  public void LibrariesReadInheritanceFoliageColoursAndStackedStrata()
  {
    using Game game = new Game();
    CultureInfo culture = CultureInfo.CurrentCulture;
    // The first frame runs under de-DE, whose decimal separator is a comma, so the float values
    // asserted below confirm that whatever is parsed in that frame doesn't depend on the current
    // culture. The culture is restored straight afterwards.
    CultureInfo.CurrentCulture = new CultureInfo("de-DE");
    game.Frames(1);
    CultureInfo.CurrentCulture = culture;

    BlockType stone = LibraryBlocks.Lookup("Stone"), mossy = LibraryBlocks.Lookup("Mossy Stone");
    // Mossy Stone shares Stone's break sound and side atlas as the same objects, yet has its own
    // top atlas.
    Assert.Same(stone.sound_break, mossy.sound_break);
    Assert.True(mossy.inventory);
    Assert.Same(stone.Atlas(BlockType.Face.Sides), mossy.Atlas(BlockType.Face.Sides));
    Assert.NotSame(stone.Atlas(BlockType.Face.Top), mossy.Atlas(BlockType.Face.Top));
    Assert.Equal("Water", LibraryBlocks.Lookup(LibraryBlocks.LibrarySize() - 1).name);
    Assert.Equal(0, LibraryBlocks.IdFromString("Nothing"));
    Assert.Equal(0.8f, LibraryBlocks.Lookup("TallGrass").foliage_height);

    Biome meadow = LibraryBiomes.BiomeGet("Meadow"), badlands = LibraryBiomes.BiomeGet("Badlands");
    Assert.Equal(new[] { LibraryBlocks.IdFromString("TallGrass"), LibraryBlocks.IdFromString("Flowers") }, meadow.foliage);
    Assert.False(meadow.foliage_color_override);
    Assert.True(badlands.foliage_color_override);
    // Each hex channel is divided by 255 to give Color's 0–1 range.
    Assert.Equal(new Color(0xb0 / 255f, 0x9a / 255f, 0x50 / 255f), badlands.foliage_color);
    Assert.Equal(0.3f, meadow.temperature_min);
    Assert.Equal(0.05f, meadow.tree_density);

    Strata[] strata = Enumerable.Range(0, LibraryStrata.LibrarySize()).Select(LibraryStrata.Lookup).ToArray();
    Assert.Equal(0, strata[0].elevation_base);
    Assert.Equal(0.5f, strata[0].scale);
    // Each strata's base must equal the previous strata's top, so the stack has no gap or overlap.
    for (int i = 1; i < strata.Length; i++)
      Assert.Equal(strata[i - 1].elevation_top, strata[i].elevation_base);
    Assert.Equal(World.Singleton.top_of_world, strata.Last().elevation_top);
    Assert.Equal(strata.Last().elevation_base, LibraryStrata.Singleton.SurfaceDepth);
    // An elevation above the top of the world still resolves to the last strata.
    Assert.Same(strata.Last(), LibraryStrata.StrataFromElevation(World.Singleton.top_of_world + 10));
  }

  [Fact]
  public void BlocksOutsideTheWorldAreVoidAndAnEdgeChangeRebuildsTheNeighbourNode()
  {
    using Game game = new Game();
    game.Frames(1);
    World world = World.Singleton;
    Column column;
    Assert.Equal(0, world.GetBlock(-1, 100, 5).id);
    Assert.Equal(0, world.GetBlock(5, world.top_of_world, 5).id);
    // A z of chunkgrid * ChunkSize is one past the last valid cell, so GetColumn returns false
    // there.
    Assert.False(world.GetColumn(5, 100, world.chunkgrid * Project.ChunkSize, out column));
    Assert.True(world.GetColumn(5, 100, 5, out column));

    // The lowest block of node 5: digging it opens the top of the block below, in node 4.
    Vector3Int dig = new Vector3Int(70, 5 * Project.ChunkSize, 70);
    // Both the dig cell and the cell under it must start solid for the face count to change.
    Assert.NotEqual(0, world.GetBlock(dig.x, dig.y - 1, dig.z).id);
    Assert.NotEqual(0, world.GetBlock(dig.x, dig.y, dig.z).id);
    MeshFilter below = world.GetChunk(2, 2).GetNode(4).GetComponent<MeshFilter>();
    int vertices = below.mesh.vertices.Length;
    world.SetBlock(dig, 0);
    game.Frames(1);
    // One frame later, the node below has exactly one more quad: the top face the dig exposed.
    Assert.Equal(vertices + 4, below.mesh.vertices.Length);

    // A node emptied of its last block drops its mesh and collider; a rebuild destroys the mesh it replaces.
    Node air = world.GetChunk(2, 2).GetNode(7);
    Vector3Int high = new Vector3Int(70, 7 * Project.ChunkSize + 5, 70);
    world.SetBlock(high, LibraryBlocks.IdFromString("Stone"));
    game.Frames(1);
    Mesh block = air.GetComponent<MeshFilter>().sharedMesh;
    // A lone block's mesh has six faces of four vertices each, so 24 vertices.
    Assert.Equal(24, block.vertices.Length);
    world.SetBlock(high, 0);
    game.Frames(1);
    // Unity overloads == so that a destroyed Object compares equal to null, which is why this test
    // uses == rather than Assert.Null on the reference.
    Assert.True(block == null, "the replaced mesh is not destroyed");
    Assert.Null(air.GetComponent<MeshFilter>().sharedMesh);
    Assert.Null(air.GetComponent<MeshCollider>().sharedMesh);
  }
}
