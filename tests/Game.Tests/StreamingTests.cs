using UnityEngine;
using Xunit;

// Visibility streams the chunks around the player; Grass meshes the foliage.
public class StreamingTests
{
  /// <summary>
  /// Scans down from the highest cell to the first non-empty block. Returns 0 if the column is
  /// empty.
  /// </summary>
  static int Top(int x, int z)
  {
    int y = World.Singleton.top_of_world - 1;
    while (y > 0 && World.Singleton.GetBlock(x, y, z).id == 0) y--;
    return y;
  }

  [Fact]
  public void ChunksAroundThePlayerAreBuiltLiveAndTheirFoliageMeshed()
  {
    using Game game = new Game();
    game.Frames(1);
    game.Drain();

    Assert.True(Game.AroundPlayerLive());
    Assert.Equal(0, World.Singleton.JobsQueued());
    // Four crossed quads a foliage block, and one more where it has a top.
    int vertices = 0;
    // The grass mesh must match this count exactly, so it holds the foliage of all 25 chunks.
    for (int cx = 0; cx < 5; cx++)
      for (int cz = 0; cz < 5; cz++)
        for (int i = 0; i < Project.ChunkHeight; i++)
          foreach (Block b in World.Singleton.GetChunk(cx, cz).GetNode(i).GetAllBlocks())
          {
            BlockType type = LibraryBlocks.Lookup(b.id);
            if (type.geometry == BlockType.Geometry.Foliage)
              vertices += type.has_top_texture ? 20 : 16;
          }
    Assert.True(vertices > 0);
    Assert.Equal(vertices, World.Singleton.grass.GetComponent<MeshFilter>().mesh.vertices.Length);

    // Made live again with no new build, the foliage keeps its mesh; a new build replaces and destroys it.
    MeshFilter foliage = World.Singleton.grass.GetComponent<MeshFilter>();
    Mesh live = foliage.sharedMesh;
    World.Singleton.grass.MakeLive();
    Assert.Same(live, foliage.sharedMesh);
    World.Singleton.grass.Build();
    World.Singleton.grass.MakeLive();
    // Unity's == reports a destroyed object as null even while the reference remains. This is how
    // destruction is checked here.
    Assert.True(live == null, "the replaced foliage mesh is not destroyed");
  }

  [Fact]
  public void FarChunksRetireAndComeBackFromTheirSavedFiles()
  {
    using Game game = new Game();
    game.Frames(1);
    game.Drain();

    // A mark in the far corner chunk, to know it comes back from its file.
    int x = 4 * Project.ChunkSize + 5, z = 4 * Project.ChunkSize + 5;
    int y = Top(x, z);
    World.Singleton.SetBlock(new Vector3Int(x, y, z), 0);
    game.Frames(1);
    Assert.Equal(y - 1, Top(x, z));
    // The node index is the elevation divided by ChunkSize.
    Mesh far = World.Singleton.GetChunk(4, 4).GetNode(y / Project.ChunkSize).GetComponent<MeshFilter>().sharedMesh;
    Assert.NotNull(far);

    // Standing in chunk (0, 0), chunks with a coordinate above 3 fall outside the build radius and
    // retire.
    Player.Singleton.Spawn(new Vector3(5f, 200f, 5f));
    game.Drain(() => World.Singleton.GetChunk(4, 4) == null);
    for (int cx = 0; cx < 5; cx++)
      for (int cz = 0; cz < 5; cz++)
        Assert.Equal(cx > 3 || cz > 3, World.Singleton.GetChunk(cx, cz) == null);
    Assert.True(far == null, "the retired node's mesh is not destroyed");

    // An edit in a retired chunk is ignored; one on the edge of a kept chunk rebuilds it and skips its retired neighbour.
    World.Singleton.SetBlock(new Vector3Int(x, y - 1, z), 0);
    // ex is the last column of chunk 3, next to the retired chunk 4.
    int ex = 4 * Project.ChunkSize - 1, ez = 3 * Project.ChunkSize + 5, ey = Top(ex, ez);
    game.Printed();
    World.Singleton.SetBlock(new Vector3Int(ex, ey, ez), 0);
    game.Frames(1);
    Assert.Equal(ey - 1, Top(ex, ez));
    Assert.DoesNotContain("Exception", game.Printed());

    // Returning brings chunk (4, 4) back from its file, which kept only the first edit.
    Player.Singleton.Spawn(new Vector3(80f, 200f, 80f));
    game.Drain();
    Assert.True(Game.AroundPlayerLive());
    Assert.Equal(y - 1, Top(x, z));
  }
}
