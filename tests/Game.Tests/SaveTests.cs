/*
 * Checks what survives a restart, what happens with a stale or preset save, edit mode, and model
 * blocks. Several games here share one save folder, so each game reads what the one before it left
 * behind.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Saves, edit mode, and model blocks from the model import.
public class SaveTests
{
  [Fact]
  public void ARestartKeepsADugBlockTheTimeAndTheViewUnlessTheChunkFileIsStale()
  {
    // The test makes this folder itself, so no Game deletes it on dispose, and the test removes it
    // at the end.
    string saves = Directory.CreateTempSubdirectory("game-tests").FullName;
    Vector3Int dug;
    float time;
    Vector2 view;
    float lowest;
    using (Game game = Game.Started(0f, 40f, saves))
    {
      // Keeps a generated column value so the restarted game can be checked to carry the same
      // chunk data.
      lowest = World.Singleton.GetChunk(2, 2).GetColumn(5, 5).noise_lowest;
      var before = Game.Around();
      game.Command("press Dig");
      game.Frames(2);
      dug = Game.OneChange(before).Key;
      time = World.Singleton.game_time;
      view = Player.Singleton.ViewAngle();
    }

    using (Game game = new Game(false, saves))
    {
      game.Frames(1);
      Assert.Equal(0, World.Singleton.GetBlock(dug.x, dug.y, dug.z).id);
      // After one frame, the game time resumes from the saved value, less than 0.1 past it.
      Assert.True(World.Singleton.game_time >= time && World.Singleton.game_time < time + 0.1f);
      Assert.Equal(view, Player.Singleton.ViewAngle());
      Assert.Equal(lowest, World.Singleton.GetChunk(2, 2).GetColumn(5, 5).noise_lowest);
    }

    // A chunk file of another version is not read: the chunk is generated anew.
    string file = Directory.GetFiles(saves, "chunk*.dat", SearchOption.AllDirectories)
      .Single(f => Path.GetFileName(f) == $"chunk{dug.x / Project.ChunkSize}-{dug.z / Project.ChunkSize}.dat");
    // With the dug block's chunk file changed in its first byte, the chunk is generated again, so
    // the dug block is solid once more.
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
  public void ASaveThatEndedInAnEdgeChunkStartsWithThePlayerStandingThere()
  {
    using Game game = new Game();
    // The world folder is named after the seed padded to eight digits, so seed 42 gives
    // World00000042. The ini file is written before the first frame so that the start reads the
    // player position from it.
    string world = Path.Combine(game.SaveDirectory, "World" + World.Singleton.Seed.ToString("D8"));
    Directory.CreateDirectory(world);
    File.WriteAllText(Path.Combine(world, "world.ini"), "[World]\nPlayerPosition = (80.00, 173.00, 10.00)\n");
    game.Frames(60);
    Vector3Int feet = Player.Singleton.character_coord;
    // The player keeps x 80 and z 10, lands on solid ground at whatever height it has there, and
    // is Standing.
    Assert.Equal(new Vector3Int(80, feet.y, 10), feet);
    Assert.NotEqual(0, World.Singleton.GetBlock(feet.x, feet.y - 1, feet.z).id);
    Assert.Equal("Standing", Player.Singleton.character_state);
  }

  [Fact]
  public void EditModeBuildsTheEditGridLiveAndSpawnsNoOne()
  {
    using Game game = new Game(editor: true);
    game.Frames(1);
    // In edit mode, the chunk grid is the edit grid. Every node of chunk (0, 0) is live and node 5
    // has geometry. The player stays at x 0 and z 0.
    Assert.Equal(World.Singleton.ChunkGridEdit, World.Singleton.chunkgrid);
    Chunk chunk = World.Singleton.GetChunk(0, 0);
    for (int i = 0; i < Project.ChunkHeight; i++)
      Assert.Equal(Node.State.Live, chunk.GetNode(i).state);
    Assert.True(chunk.GetNode(5).GetComponent<MeshFilter>().mesh.vertices.Length > 0);
    Assert.Equal(0f, Player.Singleton.Position().x);
    Assert.Equal(0f, Player.Singleton.Position().z);
  }

  [Fact]
  public void AModelBlockWhoseModelFileIsMissingIsPlacedWithNoEntity()
  {
    using Game game = new Game();
    string shipped = Application.dataPath;
    // For the first frame, the data path points at an empty folder, so the model library finds no
    // model files. The shipped path is put back afterwards.
    Application.dataPath = Directory.CreateTempSubdirectory("game-assets").FullName;
    game.Frames(1);
    Directory.Delete(Application.dataPath, true);
    Application.dataPath = shipped;
    Assert.Null(LibraryModels.Lookup("gear12"));

    Vector3Int place = Player.Singleton.character_coord + new Vector3Int(0, 0, 2);
    ushort gear = LibraryBlocks.IdFromString("Gear");
    // Placing a Gear block with no model keeps the block, makes no entity and prints no exception.
    World.Singleton.SetBlock(place, gear);
    game.Frames(1);
    Assert.Equal(gear, World.Singleton.GetBlock(place.x, place.y, place.z).id);
    Assert.Empty(Object.FindObjectsOfType<Entity>());
    Assert.DoesNotContain("Exception", game.Printed());
  }

  [Fact]
  public void ImportWritesTheModelAndPlacingItsBlockMakesAnEntity()
  {
    using Game game = Game.Started(0f, 40f);
    // A new asset tree holds only a copy of gear12.blend to import and an empty Models folder.
    string assets = Directory.CreateTempSubdirectory("game-assets").FullName;
    string import = Path.Combine(assets, "Resources", "ImportModels");
    Directory.CreateDirectory(import);
    Directory.CreateDirectory(Path.Combine(assets, "Resources", "Models"));
    File.Copy(Path.Combine(Application.dataPath, "Resources", "ImportModels", "gear12.blend"), Path.Combine(import, "gear12.blend"));
    string shipped = Application.dataPath;
    Application.dataPath = assets;
    // The console runs CreateLibrary against that tree. The model file it writes must match the
    // shipped one byte for byte.
    game.Command("call LibraryModels CreateLibrary");
    Assert.Equal(File.ReadAllBytes(Path.Combine(shipped, "Resources", "Models", "gear12.mdl")),
      File.ReadAllBytes(Path.Combine(assets, "Resources", "Models", "gear12.mdl")));
    Application.dataPath = shipped;
    Directory.Delete(assets, true);
    Assert.Contains("gear12", game.Printed());

    ushort gear = LibraryBlocks.IdFromString("Gear");
    // Scrolling back one step chooses Gear.
    game.Command("axis Mouse ScrollWheel -1");
    game.Frames(1);
    game.Command("axis Mouse ScrollWheel 0");
    game.Command("press Interact");
    game.Frames(2);
    Entity entity = Object.FindObjectsOfType<Entity>().Single();
    Assert.Equal("gear12", entity.model_name);
    Assert.Equal(gear, World.Singleton.GetBlock(entity.coord.x, entity.coord.y, entity.coord.z).id);
    // The entity stands on the floor of its block, centred in x and z by the added 0.5.
    Assert.Equal(entity.coord + new Vector3(0.5f, 0f, 0.5f), entity.transform.position);
    ModelInfo model = LibraryModels.Lookup("gear12");
    // The entity shares the library model's mesh and collider objects, not copies of them.
    Assert.Same(model.mesh, entity.GetComponent<MeshFilter>().sharedMesh);
    Assert.Same(model.collider, entity.GetComponent<MeshCollider>().sharedMesh);
  }
}
