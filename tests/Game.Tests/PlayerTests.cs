/*
 * Drives the player through the scene with typed commands: landing and jumping, walking the way it
 * faces, digging and building with their sounds, picking the cursor block, and clearing foliage.
 * Game.Started lands the player and turns the view first, and Game.Around and Game.OneChange
 * compare the blocks near the player before and after an action.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The player's jobs through the scene and typed input: landing, walking, digging, building, selecting.
public class PlayerTests
{
  [Fact]
  public void PlayerLandsStandsAndJumpsOnlyFromTheGround()
  {
    using Game game = new Game();
    // Sixty frames are enough to fall to the ground, which prints the landing sound.
    game.Frames(60);
    Assert.Contains("audio: landing", game.Printed());
    float ground = Player.Singleton.Position().y;
    Vector3Int feet = Player.Singleton.character_coord;
    Assert.NotEqual(0, World.Singleton.GetBlock(feet.x, feet.y - 1, feet.z).id);
    game.Frames(30);
    // Over 30 more frames on the ground, the height stays the same to two decimals.
    Assert.Equal(ground, Player.Singleton.Position().y, 2);

    game.Command("press Jump");
    game.Frames(10);
    float first = Player.Singleton.Position().y;
    Assert.True(first > ground + 0.3f);
    // This second press comes while the player is in the air. The peak must stay under 2 above the
    // ground, and after 60 frames the player is back at ground height.
    game.Command("press Jump");
    float peak = first;
    for (int i = 0; i < 60; i++) { game.Frames(1); peak = Mathf.Max(peak, Player.Singleton.Position().y); }
    Assert.True(peak < ground + 2f, "jumped again in the air: " + peak);
    Assert.Equal(ground, Player.Singleton.Position().y, 2);
  }

  [Fact]
  public void WalkingMovesThePlayerTheWayItFaces()
  {
    using Game game = Game.Started(90f, 0f);
    Vector3 start = Player.Singleton.Position();
    game.Command("axis Vertical 1");
    game.Frames(100);
    Vector3 moved = Player.Singleton.Position() - start;
    // Facing east, walking forward moves the player along +x, with almost no drift in z.
    Assert.True(moved.x > 1f && Mathf.Abs(moved.z) < 0.1f, "moved " + moved);
    game.Command("screen");
    Assert.Contains("Walking East", game.Printed());
  }

  [Fact]
  public void DigThenBuildChangeTheWorldAndPlayTheirSounds()
  {
    using Game game = Game.Started(0f, 40f);
    Assert.True(BuildProbe.Singleton.valid);
    ushort cursor = BuildProbe.Singleton.id_cursor;
    var before = Game.Around();
    game.Printed();

    game.Command("press Dig");
    game.Frames(2);
    // Exactly one block changes: the cursor block becomes air, and its type's break sound plays.
    var dug = Game.OneChange(before);
    Assert.Equal(cursor, before[dug.Key]);
    Assert.Equal(0, dug.Value);
    Assert.Contains("audio: " + LibraryBlocks.Lookup(cursor).sound_break.name, game.Printed());

    before = Game.Around();
    // The wheel is held at 1 for a single frame, then put back to 0, so the block choice steps
    // only once.
    game.Command("axis Mouse ScrollWheel 1");
    game.Frames(1);
    game.Command("axis Mouse ScrollWheel 0");
    game.Command("press Interact");
    game.Frames(2);
    var built = Game.OneChange(before);
    Assert.Equal(LibraryBlocks.IdFromString("Grass"), built.Value);
    Assert.Contains("audio: place", game.Printed());

    // One notch up the wheel is a small value: it steps to the next block too.
    before = Game.Around();
    // At 0.1 the choice steps once more, from Grass to Dirt.
    game.Command("axis Mouse ScrollWheel 0.1");
    game.Frames(1);
    game.Command("axis Mouse ScrollWheel 0");
    game.Command("press Interact");
    game.Frames(2);
    Assert.Equal(LibraryBlocks.IdFromString("Dirt"), Game.OneChange(before).Value);
  }

  [Fact]
  public void SelectPicksTheCursorBlockToBuild()
  {
    using Game game = Game.Started(0f, 40f);
    ushort cursor = BuildProbe.Singleton.id_cursor;
    var before = Game.Around();
    // Select makes the cursor block the one to build, so Interact places a block of that same id.
    game.Command("press Select");
    game.Frames(1);
    game.Command("press Interact");
    game.Frames(2);
    Assert.Equal(cursor, Game.OneChange(before).Value);
  }

  [Fact]
  public void DiggingABlockUnderFoliageClearsTheFoliage()
  {
    using Game game = Game.Started(0f, 0f);
    game.Drain();
    Vector3Int c = Player.Singleton.character_coord;
    ushort stone = LibraryBlocks.IdFromString("Stone");
    // Builds two stacked stone blocks two ahead of the player, with tall grass on top. The foliage
    // mesh is then rebuilt and made live so its vertex count includes that grass.
    World.Singleton.SetBlock(c + new Vector3Int(0, 0, 2), stone);
    World.Singleton.SetBlock(c + new Vector3Int(0, 1, 2), stone);
    World.Singleton.SetBlock(c + new Vector3Int(0, 2, 2), LibraryBlocks.IdFromString("TallGrass"));
    World.Singleton.grass.Build();
    World.Singleton.grass.MakeLive();
    int foliage = World.Singleton.grass.GetComponent<MeshFilter>().mesh.vertices.Length;
    game.Frames(2);

    game.Command("press Dig");
    game.Frames(2);
    // With the view level, Dig removes the upper stone block, and the tall grass above it goes
    // too. The foliage mesh loses 16 vertices, which are the grass's four crossed quads.
    Assert.Equal(0, World.Singleton.GetBlock(c.x, c.y + 1, c.z + 2).id);
    Assert.Equal(0, World.Singleton.GetBlock(c.x, c.y + 2, c.z + 2).id);
    Assert.Equal(foliage - 16, World.Singleton.grass.GetComponent<MeshFilter>().mesh.vertices.Length);
  }
}
