using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityPlayer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the game as the player stand-in does: the scene of src/, frames, typed input.
public sealed class Game : IDisposable
{
  public static readonly string ProjectPath = FindProject();
  public readonly string SaveDirectory;
  readonly bool _owns_saves;
  readonly StringWriter _out = new StringWriter();
  /// <summary>
  /// Console output and Application paths are process-wide, which is why test parallelization is
  /// disabled for the assembly.
  /// </summary>
  readonly TextWriter _stdout = System.Console.Out, _stderr = System.Console.Error;

  /// <summary>
  /// Walks up from the test binaries' folder until a folder holding src/Assembly-CSharp.csproj is
  /// found.
  /// </summary>
  static string FindProject()
  {
    string dir = AppContext.BaseDirectory;
    while (!File.Exists(Path.Combine(dir, "src", "Assembly-CSharp.csproj")))
      dir = Path.GetDirectoryName(dir);
    return Path.Combine(dir, "src");
  }

  // Loads the scene, with its saves in a new folder unless one is given; no frame is run yet.
  public Game(bool editor = false, string save_directory = null)
  {
    // Dispose deletes only a folder this instance created. A given folder belongs to the caller
    // and can be shared by several games in turn.
    _owns_saves = save_directory == null;
    SaveDirectory = save_directory ?? Directory.CreateTempSubdirectory("game-tests").FullName;
    Application.persistentDataPath = SaveDirectory;
    // Output and errors go to one writer, so Printed returns them interleaved in the order they
    // were printed.
    System.Console.SetOut(_out);
    System.Console.SetError(_out);
    Host.Load(ProjectPath, editor);
  }

  // What the game printed (Debug.Log, audio, exceptions) since the last call.
  public string Printed()
  {
    string text = _out.ToString();
    // Clearing the buffer means each call returns only the text printed since the previous call.
    _out.GetStringBuilder().Clear();
    return text;
  }

  public void Frames(int count) { Host.Frames(count); }

  public void Command(string line) { Host.Command(line, _out); }

  // Starts, lands, grabs the mouse and turns the view by (x, y) degrees.
  public static Game Started(float turn_x, float look_down, string save_directory = null)
  {
    Game game = new Game(false, save_directory);
    // Sixty frames let the player land before any input is given.
    game.Frames(60);
    game.Command("press Mouse0");
    game.Frames(1);
    // The axis is held for 20 frames, so each frame gets a twentieth of the turn. For example, 90
    // degrees gives 4.5. Looking down needs a negative Mouse Y.
    game.Command("axis Mouse X " + turn_x / 20f);
    game.Command("axis Mouse Y " + -look_down / 20f);
    game.Frames(20);
    // The axes are reset so the view stops turning.
    game.Command("axis Mouse X 0");
    game.Command("axis Mouse Y 0");
    game.Frames(2);
    return game;
  }

  // The blocks around the player.
  public static Dictionary<Vector3Int, ushort> Around()
  {
    Vector3Int c = Player.Singleton.character_coord;
    Dictionary<Vector3Int, ushort> blocks = new Dictionary<Vector3Int, ushort>();
    // This covers 11 by 7 by 11 blocks, 847 in all, around the player's coordinate.
    for (int x = -5; x <= 5; x++)
      for (int y = -3; y <= 3; y++)
        for (int z = -5; z <= 5; z++)
          blocks[c + new Vector3Int(x, y, z)] = World.Singleton.GetBlock(c.x + x, c.y + y, c.z + z).id;
    return blocks;
  }

  // The one block that changed since before.
  public static KeyValuePair<Vector3Int, ushort> OneChange(Dictionary<Vector3Int, ushort> before)
  {
    // The player must not move between the two snapshots. Otherwise a new key is missing from
    // before and the indexer throws.
    var changed = Around().Where(b => before[b.Key] != b.Value).ToList();
    Assert.Single(changed);
    return changed[0];
  }

  // Every chunk within the build radius of the player is there, built, and all its nodes live.
  public static bool AroundPlayerLive()
  {
    World world = World.Singleton;
    Vector3Int center = Player.Singleton.character_coord / Project.ChunkSize;
    for (int x = center.x - Visibility.BuildRadius; x <= center.x + Visibility.BuildRadius; x++)
      for (int z = center.z - Visibility.BuildRadius; z <= center.z + Visibility.BuildRadius; z++)
      {
        // Chunks off the grid are skipped, so near the world's edge fewer chunks are checked.
        if (!world.GridValid(new Vector3Int(x, 0, z))) continue;
        Chunk chunk = world.GetChunk(x, z);
        if (chunk == null || chunk.state != Chunk.State.Built) return false;
        for (int i = 0; i < Project.ChunkHeight; i++)
          if (chunk.GetNode(i).state != Node.State.Live) return false;
      }
    return true;
  }

  // Frames until the streaming thread has handed over all its jobs and done holds (a minute at most).
  public void Drain(Func<bool> done = null)
  {
    done = done ?? AroundPlayerLive;
    DateTime end = DateTime.Now.AddSeconds(60);
    do
    {
      Host.Frame();
      if (World.Singleton.ReadyForJobs()) System.Threading.Thread.Sleep(5);
    }
    while (!(World.Singleton.ReadyForJobs() && done()) && DateTime.Now < end);
    Host.Frames(2);
  }

  public void Dispose()
  {
    // Quitting before the streams are restored keeps anything printed during shutdown in the
    // captured output.
    Host.Quit();
    System.Console.SetOut(_stdout);
    System.Console.SetError(_stderr);
    if (_owns_saves)
      Directory.Delete(SaveDirectory, true);
  }
}
