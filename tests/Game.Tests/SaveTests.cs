using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Saves, edit mode, and model blocks from the model import.
public class SaveTests
{
  static Game LookingDown(string save_directory = null)
  {
    Game game = new Game(false, save_directory);
    game.Frames(60);
    game.Command("press Mouse0");
    game.Frames(1);
    game.Command("axis Mouse Y -2");
    game.Frames(20);
    game.Command("axis Mouse Y 0");
    game.Frames(2);
    return game;
  }

  static Vector3Int FindChange(System.Func<Vector3Int, bool> changed)
  {
    Vector3Int c = Player.Singleton.character_coord;
    for (int x = -5; x <= 5; x++)
      for (int y = -3; y <= 3; y++)
        for (int z = -5; z <= 5; z++)
          if (changed(c + new Vector3Int(x, y, z))) return c + new Vector3Int(x, y, z);
    throw new Xunit.Sdk.XunitException("no block changed");
  }

  [Fact]
  public void ARestartKeepsADugBlockTheTimeAndTheViewUnlessTheChunkFileIsStale()
  {
    string saves = Directory.CreateTempSubdirectory("game-tests").FullName;
    Vector3Int dug;
    float time;
    Vector2 view;
    using (Game game = LookingDown(saves))
    {
      Vector3Int c = Player.Singleton.character_coord;
      ushort[,,] before = new ushort[11, 7, 11];
      for (int x = 0; x < 11; x++) for (int y = 0; y < 7; y++) for (int z = 0; z < 11; z++)
        before[x, y, z] = World.Singleton.GetBlock(c.x + x - 5, c.y + y - 3, c.z + z - 5).id;
      game.Command("press Dig");
      game.Frames(2);
      dug = FindChange(p => World.Singleton.GetBlock(p.x, p.y, p.z).id != before[p.x - c.x + 5, p.y - c.y + 3, p.z - c.z + 5]);
      time = World.Singleton.game_time;
      view = Player.Singleton.ViewAngle();
    }

    using (Game game = new Game(false, saves))
    {
      game.Frames(1);
      Assert.Equal(0, World.Singleton.GetBlock(dug.x, dug.y, dug.z).id);
      Assert.True(World.Singleton.game_time >= time && World.Singleton.game_time < time + 0.1f);
      Assert.Equal(view, Player.Singleton.ViewAngle());
    }

    // A chunk file of another version is not read: the chunk is generated anew.
    string file = Directory.GetFiles(saves, "chunk*.dat", SearchOption.AllDirectories)
      .Single(f => Path.GetFileName(f) == $"chunk{dug.x / Project.ChunkSize}-{dug.z / Project.ChunkSize}.dat");
    byte[] bytes = File.ReadAllBytes(file);
    bytes[0] = 99;
    File.WriteAllBytes(file, bytes);
    using (Game game = new Game(false, saves))
    {
      game.Frames(1);
      Assert.NotEqual(0, World.Singleton.GetBlock(dug.x, dug.y, dug.z).id);
    }
    Directory.Delete(saves, true);
  }

  [Fact]
  public void EditModeBuildsTheEditGridLiveAndSpawnsNoOne()
  {
    using Game game = new Game(editor: true);
    game.Frames(1);
    Assert.Equal(World.Singleton.ChunkGridEdit, World.Singleton.chunkgrid);
    Chunk chunk = World.Singleton.GetChunk(0, 0);
    for (int i = 0; i < Project.ChunkHeight; i++)
      Assert.Equal(Node.State.Live, chunk.GetNode(i).state);
    Assert.True(chunk.GetNode(5).GetComponent<MeshFilter>().mesh.vertices.Length > 0);
    Assert.Equal(0f, Player.Singleton.Position().x);
    Assert.Equal(0f, Player.Singleton.Position().z);
  }

  [Fact]
  public void ImportWritesTheModelAndPlacingItsBlockMakesAnEntity()
  {
    using Game game = LookingDown();
    string assets = Directory.CreateTempSubdirectory("game-assets").FullName;
    string import = Path.Combine(assets, "Resources", "ImportModels");
    Directory.CreateDirectory(import);
    Directory.CreateDirectory(Path.Combine(assets, "Resources", "Models"));
    File.Copy(Path.Combine(Application.dataPath, "Resources", "ImportModels", "gear12.blend"), Path.Combine(import, "gear12.blend"));
    string shipped = Application.dataPath;
    Application.dataPath = assets;
    game.Command("call LibraryModels CreateLibrary");
    Assert.Equal(File.ReadAllBytes(Path.Combine(shipped, "Resources", "Models", "gear12.mdl")),
      File.ReadAllBytes(Path.Combine(assets, "Resources", "Models", "gear12.mdl")));
    Application.dataPath = shipped;
    Directory.Delete(assets, true);
    Assert.Contains("gear12", game.Printed());

    ushort gear = LibraryBlocks.IdFromString("Gear");
    game.Command("axis Mouse ScrollWheel -1");
    game.Frames(1);
    game.Command("axis Mouse ScrollWheel 0");
    game.Command("press Interact");
    game.Frames(2);
    Entity entity = Object.FindObjectsOfType<Entity>().Single();
    Assert.Equal("gear12", entity.model_name);
    Assert.Equal(gear, World.Singleton.GetBlock(entity.coord.x, entity.coord.y, entity.coord.z).id);
    Assert.Equal(entity.coord + new Vector3(0.5f, 0f, 0.5f), entity.transform.position);
    ModelInfo model = LibraryModels.Lookup("gear12");
    Assert.Same(model.mesh, entity.GetComponent<MeshFilter>().sharedMesh);
    Assert.Same(model.collider, entity.GetComponent<MeshCollider>().sharedMesh);
  }
}
