/*
 * A background thread loops while world.running is true and, whenever the world is ready for jobs,
 * plans one round around the player's chunk. Missing chunks within BuildRadius get InitializeChunk
 * jobs. Nodes that have data and are ready get their polygons built on this thread and a MakeLive
 * job. If anything was built, grass is rebuilt once. Chunks beyond RetireRadius are marked and get
 * Retire jobs. The jobs go to World as an array for the main thread to run.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

// The streaming thread: keeps the chunks around the player generated and built,
// retires the far ones, and hands the main thread the jobs that must run there.
public static class Visibility
{
  // The radius of World.Preload.
  public static int BuildRadius = 2;
  public static int RetireRadius = 3;
  public static int SleepMilliseconds = 5;

  private static Thread _thread;

  public static void StartThread()
  {
    _thread = new Thread(Run);
    // A background thread does not keep the process alive on its own.
    _thread.IsBackground = true;
    _thread.Start();
  }

  public static void StopThread()
  {
    // Join waits for Run to return, which happens only after world.running turns false.
    if (_thread != null)
      _thread.Join();
    _thread = null;
  }

  private static void Run()
  {
    World world = World.Singleton;
    while (world.running)
    {
      if (world.ReadyForJobs())
      {
        List<Job> jobs = Plan(world);
        if (jobs.Count > 0)
          world.GiveJobs(jobs.ToArray());
      }
      Thread.Sleep(SleepMilliseconds);
    }
  }

  private static bool Retiring(Chunk chunk)
  {
    return chunk.state == Chunk.State.MarkedForRetire || chunk.state == Chunk.State.Retired;
  }

  // One round around the player's chunk.
  private static List<Job> Plan(World world)
  {
    List<Job> jobs = new List<Job>();
    Vector3Int center = Player.Singleton.character_coord / Project.ChunkSize;
    bool built = false;

    // A square of (2 * BuildRadius + 1) chunks on a side: radius 2 gives 25 grid cells.
    for (int x = center.x - BuildRadius; x <= center.x + BuildRadius; x++)
    {
      for (int z = center.z - BuildRadius; z <= center.z + BuildRadius; z++)
      {
        Vector3Int grid = new Vector3Int(x, 0, z);
        if (!world.GridValid(grid))
          continue;

        Chunk chunk = world.GetChunk(x, z);
        // A chunk that does not exist yet only gets its init job this round; its nodes are checked
        // in a later round.
        if (chunk == null)
        {
          jobs.Add(new Job(Job.JobDescription.InitializeChunk, grid));
          continue;
        }

        if (Retiring(chunk))
          continue;

        chunk.PreloadData();
        for (int i = 0; i < Project.ChunkHeight; i++)
        {
          Node node = chunk.GetNode(i);
          if (node.state == Node.State.HaveData && node.ReadyToBuildPolygons())
          {
            node.BuildPolygons();
            jobs.Add(new Job(Job.JobDescription.MakeLive, new Vector3Int(x, i, z)));
            built = true;
          }
        }
      }
    }

    if (built)
    {
      // The grass is locked while it is rebuilt on this thread.
      lock (world.grass)
      {
        world.grass.Build();
      }
      jobs.Add(new Job(Job.JobDescription.UpdateFoliage, Vector3Int.zero));
    }

    for (int x = 0; x < world.chunkgrid; x++)
    {
      for (int z = 0; z < world.chunkgrid; z++)
      {
        Chunk chunk = world.GetChunk(x, z);
        // Chunks already marked are skipped, so each one gets a single Retire job.
        if (chunk == null || Retiring(chunk))
          continue;

        // Distance is measured per axis: with the center at x 10 and RetireRadius 3, x 14 retires
        // and x 13 stays. Since BuildRadius is below RetireRadius, chunks built this round are not
        // retired in the same round.
        if (Mathf.Abs(x - center.x) > RetireRadius || Mathf.Abs(z - center.z) > RetireRadius)
        {
          chunk.MarkForRetire();
          jobs.Add(new Job(Job.JobDescription.Retire, new Vector3Int(x, 0, z)));
        }
      }
    }

    return jobs;
  }
}
