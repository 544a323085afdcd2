/*
 * Runs the start and the in-game console through typed commands: the player is spawned standing on
 * a built start chunk, and the console opens, echoes input and closes.
 */
using System;
using UnityEngine;
using Xunit;

// The start job and the console, through the scene and typed input.
public class StartTests
{
  [Fact]
  public void StartSpawnsThePlayerStandingOnTheBuiltStartChunk()
  {
    using Game game = new Game();
    game.Frames(60);

    Player player = Player.Singleton;
    Vector3Int feet = player.character_coord;
    Assert.NotEqual(0, World.Singleton.GetBlock(feet.x, feet.y - 1, feet.z).id);
    Assert.Equal("Standing", player.character_state);

    // Chunk (2, 2) is the start chunk. Every node is live and together they have vertices. A node
    // may have no mesh, which counts as 0.
    Chunk start = World.Singleton.GetChunk(2, 2);
    Assert.Equal(Chunk.State.Built, start.state);
    int vertices = 0;
    for (int i = 0; i < Project.ChunkHeight; i++)
    {
      Assert.Equal(Node.State.Live, start.GetNode(i).state);
      vertices += start.GetNode(i).GetComponent<MeshFilter>().mesh?.vertices.Length ?? 0;
    }
    Assert.True(vertices > 0);

    game.Command("screen");
    // The screen line shows state, heading and the feet coordinate.
    Assert.Contains("Standing North " + feet, game.Printed());
  }

  [Fact]
  public void ConsoleOpensEchoesACommandAndClosesOnABacktick()
  {
    using Game game = new Game();
    game.Frames(2);
    Assert.False(Console.Visible());

    game.Command("press BackQuote");
    game.Frames(1);
    Assert.True(Console.Visible());

    game.Command("type hello");
    game.Command("press Return");
    game.Frames(1);
    game.Printed();
    game.Command("screen");
    string screen = game.Printed();
    // The typed command is echoed in yellow, after the earlier spawn message.
    int spawned = screen.IndexOf("World:: Spawning player.", StringComparison.Ordinal);
    int echoed = screen.IndexOf("<color=#ffff00>hello</color>", StringComparison.Ordinal);
    Assert.True(spawned >= 0 && echoed > spawned, screen);

    // Typing a backtick, not pressing it, closes the console too.
    game.Command("type `");
    game.Frames(1);
    Assert.False(Console.Visible());
  }
}
