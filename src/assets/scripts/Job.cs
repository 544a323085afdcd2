using UnityEngine;

// One job for the main thread, planned by Visibility.
public struct Job
{
  public enum JobDescription
  {
    InitializeChunk,
    MakeLive,
    UpdateFoliage,
    Retire,
  }

  public JobDescription Description { get; private set; }
  public Vector3Int Grid { get; private set; }

  public Job(JobDescription description, Vector3Int grid)
  {
    Description = description;
    Grid = grid;
  }
}
