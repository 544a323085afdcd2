/*
 * Gathers the foliage blocks of every built chunk into one GenMesh in Build and hands it over
 * through a field guarded by lock(this). MakeLive, on the main thread, turns the waiting GenMesh
 * into the renderer's mesh and clears the field. Init drops any mesh still waiting. A second Build
 * before MakeLive replaces the first result, so only the latest gets shown.
 */
using UnityEngine;

// The foliage of the world in one mesh: built off the main thread, made live on it.
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class Grass : MonoBehaviour
{
  private GenMesh _genmesh;

  public void Init()
  {
    _genmesh = null;
  }

  // Every foliage block of the nodes that have their mesh.
  public void Build()
  {
    GenMesh gm = new GenMesh();
    World world = World.Singleton;

    // Scans all chunkgrid × chunkgrid chunk slots, skipping empty slots and chunks not yet Built.
    for (int x = 0; x < world.chunkgrid; x++)
    {
      for (int z = 0; z < world.chunkgrid; z++)
      {
        Chunk chunk = world.GetChunk(x, z);
        if (chunk == null || chunk.state != Chunk.State.Built)
          continue;

        for (int i = 0; i < Project.ChunkHeight; i++)
        {
          Node node = chunk.GetNode(i);
          // Only nodes that have a mesh or are live contribute, so foliage matches the terrain
          // that is shown.
          if (node.state != Node.State.HaveMesh && node.state != Node.State.Live)
            continue;

          Block[,,] blocks = node.GetAllBlocks();
          Stepper step = new Stepper(Project.ChunkSize);
          while (step.Loop())
          {
            ushort id = blocks[step.x, step.y, step.z].id;
            if (id == 0)
              continue;

            BlockType type = LibraryBlocks.Lookup(id);
            if (type.geometry != BlockType.Geometry.Foliage)
              continue;

            Column column = chunk.GetColumn(step.x, step.z);
            // Biome-coloured types take the column's foliage_color; all other types are left
            // white.
            Color color = type.color_source == BlockType.ColorSource.Biome ? column.foliage_color : Color.white;
            Vector3 pos = node.origin_coords + new Vector3Int(step.x, step.y, step.z);
            // Every foliage block in a column shares this rotation, in degrees, scaled from the
            // column's noise_random.
            float angle = column.noise_random * 360f;

            PolyBuilder.AddFoliage(gm, pos, type.foliage_height, angle, type.Uv(BlockType.Face.Sides), color);
            if (type.has_top_texture)
              PolyBuilder.AddFoliageTop(gm, pos, type.foliage_height, angle, type.Uv(BlockType.Face.Top), color);
          }
        }
      }
    }

    // Publishes the finished mesh under the same lock MakeLive takes, so MakeLive never sees a
    // half-set field.
    lock (this)
    {
      _genmesh = gm;
    }
  }

  // Puts the last built mesh on the renderer (main thread).
  public void MakeLive()
  {
    lock (this)
    {
      if (_genmesh == null)
        return;

      // The old mesh is destroyed first, because Unity does not free a replaced mesh on its own.
      Destroy(GetComponent<MeshFilter>().sharedMesh);
      GetComponent<MeshFilter>().mesh = _genmesh.CreateMesh();
      GetComponent<MeshRenderer>().material = LibraryAtlas.Singleton.AtlasMaterial;
      // Cleared so that a later MakeLive without a new Build does nothing.
      _genmesh = null;
    }
  }
}
