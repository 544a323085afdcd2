using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The player's jobs through the scene and typed input: landing, walking, digging, building, selecting.
public class PlayerTests
{
  // Starts, lands, grabs the mouse and turns the view by (x, y) degrees.
  static Game Started(float turn_x, float look_down)
  {
    Game game = new Game();
    game.Frames(60);
    game.Command("press Mouse0");
    game.Frames(1);
    game.Command("axis Mouse X " + turn_x / 20f);
    game.Command("axis Mouse Y " + -look_down / 20f);
    game.Frames(20);
    game.Command("axis Mouse X 0");
    game.Command("axis Mouse Y 0");
    game.Frames(2);
    return game;
  }

  static Dictionary<Vector3Int, ushort> Around()
  {
    Vector3Int c = Player.Singleton.character_coord;
    Dictionary<Vector3Int, ushort> blocks = new Dictionary<Vector3Int, ushort>();
    for (int x = -5; x <= 5; x++)
      for (int y = -3; y <= 3; y++)
        for (int z = -5; z <= 5; z++)
          blocks[c + new Vector3Int(x, y, z)] = World.Singleton.GetBlock(c.x + x, c.y + y, c.z + z).id;
    return blocks;
  }

  static KeyValuePair<Vector3Int, ushort> OneChange(Dictionary<Vector3Int, ushort> before)
  {
    var changed = Around().Where(b => before[b.Key] != b.Value).ToList();
    Assert.Single(changed);
    return changed[0];
  }

  [Fact]
  public void PlayerLandsStandsAndJumpsOnlyFromTheGround()
  {
    using Game game = new Game();
    game.Frames(60);
    Assert.Contains("audio: landing", game.Printed());
    float ground = Player.Singleton.Position().y;
    Vector3Int feet = Player.Singleton.character_coord;
    Assert.NotEqual(0, World.Singleton.GetBlock(feet.x, feet.y - 1, feet.z).id);
    game.Frames(30);
    Assert.Equal(ground, Player.Singleton.Position().y, 2);

    game.Command("press Jump");
    game.Frames(10);
    float first = Player.Singleton.Position().y;
    Assert.True(first > ground + 0.3f);
    game.Command("press Jump");
    float peak = first;
    for (int i = 0; i < 60; i++) { game.Frames(1); peak = Mathf.Max(peak, Player.Singleton.Position().y); }
    Assert.True(peak < ground + 2f, "jumped again in the air: " + peak);
    Assert.Equal(ground, Player.Singleton.Position().y, 2);
  }

  [Fact]
  public void WalkingMovesThePlayerTheWayItFaces()
  {
    using Game game = Started(90f, 0f);
    Vector3 start = Player.Singleton.Position();
    game.Command("axis Vertical 1");
    game.Frames(100);
    Vector3 moved = Player.Singleton.Position() - start;
    Assert.True(moved.x > 1f && Mathf.Abs(moved.z) < 0.1f, "moved " + moved);
    game.Command("screen");
    Assert.Contains("Walking East", game.Printed());
  }

  [Fact]
  public void DigThenBuildChangeTheWorldAndPlayTheirSounds()
  {
    using Game game = Started(0f, 40f);
    Assert.True(BuildProbe.Singleton.valid);
    ushort cursor = BuildProbe.Singleton.id_cursor;
    var before = Around();
    game.Printed();

    game.Command("press Dig");
    game.Frames(2);
    var dug = OneChange(before);
    Assert.Equal(cursor, before[dug.Key]);
    Assert.Equal(0, dug.Value);
    Assert.Contains("audio: " + LibraryBlocks.Lookup(cursor).sound_break.name, game.Printed());

    before = Around();
    game.Command("axis Mouse ScrollWheel 1");
    game.Frames(1);
    game.Command("axis Mouse ScrollWheel 0");
    game.Command("press Interact");
    game.Frames(2);
    var built = OneChange(before);
    Assert.Equal(LibraryBlocks.IdFromString("Grass"), built.Value);
    Assert.Contains("audio: place", game.Printed());
  }

  [Fact]
  public void SelectPicksTheCursorBlockToBuild()
  {
    using Game game = Started(0f, 40f);
    ushort cursor = BuildProbe.Singleton.id_cursor;
    var before = Around();
    game.Command("press Select");
    game.Frames(1);
    game.Command("press Interact");
    game.Frames(2);
    Assert.Equal(cursor, OneChange(before).Value);
  }

  [Fact]
  public void DiggingABlockUnderFoliageClearsTheFoliage()
  {
    using Game game = Started(0f, 0f);
    game.Drain();
    Vector3Int c = Player.Singleton.character_coord;
    ushort stone = LibraryBlocks.IdFromString("Stone");
    World.Singleton.SetBlock(c + new Vector3Int(0, 0, 2), stone);
    World.Singleton.SetBlock(c + new Vector3Int(0, 1, 2), stone);
    World.Singleton.SetBlock(c + new Vector3Int(0, 2, 2), LibraryBlocks.IdFromString("TallGrass"));
    World.Singleton.grass.Build();
    World.Singleton.grass.MakeLive();
    int foliage = World.Singleton.grass.GetComponent<MeshFilter>().mesh.vertices.Length;
    game.Frames(2);

    game.Command("press Dig");
    game.Frames(2);
    Assert.Equal(0, World.Singleton.GetBlock(c.x, c.y + 1, c.z + 2).id);
    Assert.Equal(0, World.Singleton.GetBlock(c.x, c.y + 2, c.z + 2).id);
    Assert.Equal(foliage - 16, World.Singleton.grass.GetComponent<MeshFilter>().mesh.vertices.Length);
  }
}
