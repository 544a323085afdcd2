using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Environment))]
[RequireComponent(typeof(Grass))]
public partial class World : MonoBehaviour
{
  /// <summary>
  /// Only the first Awake or OnValidate sets this, and a later instance never replaces it.
  /// </summary>
  public static World Singleton;

  [HideInInspector]
  public int chunkgrid { get; private set; }
  public int ChunkGridPlay = 5;
  public int ChunkGridEdit = 1;
  public int BiomeGrid = 1;
  public int TestChunkMin;
  public int TestChunkMax = 99;

  public GameObject WorldContainer;
  public GameObject PoolContainer;
  public int Seed;

  public bool DisableCache = false;

  // Current state
  [HideInInspector]
  public bool running { get; private set; }
  [HideInInspector]
  public bool ready { get; private set; }
  [HideInInspector]
  public int top_of_world { get; private set; }
  [HideInInspector]
  public int depthsurface { get; private set; }
  [HideInInspector]
  public int depthlavalayer { get; private set; }
  [HideInInspector]
  public Grass grass { get; private set; }
  [HideInInspector]
  public float game_time { get; internal set; }
  [HideInInspector]
  public string save_location { get; internal set; }

  // Chunk data
  private Dictionary<int, Chunk> _chunk_collection;
  private Biome[,] _biome_grid;
  private Block _void_block;

  private Queue _job_queue;
  private Queue _chunk_pool;
  private Bbox _bbox_rebuild;
  private bool _force_rebuild_grass;

  // ============================================================================
  // Query
  // ============================================================================
  private int GetHashkey(Vector3Int grid)
  {
    // Key is x + z * chunkgrid, and y is ignored because all nodes of a column share one chunk. It
    // is unique only for x in [0, chunkgrid). With chunkgrid 8, grid (3, y, 2) gives 19.
    return grid.x + grid.z * chunkgrid;
  }

  private int GetHashkey(int x, int z)
  {
    return x + z * chunkgrid;
  }

  public int JobsQueued()
  {
    return _job_queue.Count;
  }

  public void TimeShift(float delta)
  {
    game_time += delta;
  }

  public bool GridValid(Vector3Int grid)
  {
    if (grid.x < 0 || grid.x >= chunkgrid)
      return false;

    if (grid.y < 0 || grid.y >= Project.ChunkHeight)
      return false;

    if (grid.z < 0 || grid.z >= chunkgrid)
      return false;

    return true;
  }

  // False outside the world; else the chunk grid index (y is the node) and the block index inside it.
  public bool CoordValidate(Vector3Int coord, out Vector3Int grid, out Vector3Int block)
  {
    grid = Vector3Int.zero;
    block = Vector3Int.zero;

    if (coord.x < 0 || coord.x >= chunkgrid * Project.ChunkSize)
      return false;

    if (coord.y < 0 || coord.y >= top_of_world)
      return false;

    if (coord.z < 0 || coord.z >= chunkgrid * Project.ChunkSize)
      return false;

    // Coordinates are non-negative here, so division and remainder split cleanly into chunk and
    // in-chunk indices.
    grid = new Vector3Int(coord.x / Project.ChunkSize, coord.y / Project.ChunkSize, coord.z / Project.ChunkSize);
    block = new Vector3Int(coord.x % Project.ChunkSize, coord.y % Project.ChunkSize, coord.z % Project.ChunkSize);
    return true;
  }

  public bool NodeDataAvailable(Vector3Int grid)
  {
    int hashkey = GetHashkey(grid);

    if (!_chunk_collection.ContainsKey(hashkey))
      return false;

    Chunk chunk = _chunk_collection[hashkey];
    // Retiring chunks stay in the dictionary until ChunkRetire removes them, so they must be
    // excluded here.
    if (chunk.state == Chunk.State.MarkedForRetire ||
      chunk.state == Chunk.State.Retired)
    {
      return false;
    }

    Node node = chunk.GetNode(grid.y);
    if (node == null)
      return false;

    return node.DataAvailable();
  }

  private void RebuildNode(Vector3Int grid)
  {
    if (!GridValid(grid))
      return;

    if (!NodeDataAvailable(grid))
      return;

    int hashkey = GetHashkey(grid);
    Chunk chunk = _chunk_collection[hashkey];

    chunk.GetNode(grid.y).BuildPolygons();
    chunk.GetNode(grid.y).MakeLive();
  }

  public void SetBlock(Vector3Int pos_in, ushort id)
  {
    Vector3Int in_block = new Vector3Int(
      pos_in.x % Project.ChunkSize,
      pos_in.y % Project.ChunkSize,
      pos_in.z % Project.ChunkSize);

    Vector3Int in_grid = new Vector3Int(
      pos_in.x / Project.ChunkSize,
      pos_in.y / Project.ChunkSize,
      pos_in.z / Project.ChunkSize);

    // In C# a negative coordinate gives a negative remainder, while its quotient can still be 0.
    // For example, -1 / n is 0 but -1 % n is -1. This check rejects such coordinates that
    // GridValid alone would accept.
    if (in_block.x < 0 || in_block.y < 0 || in_block.z < 0)
      return;

    if (!GridValid(in_grid))
      return;

    // Modify the chunk data.
    int hashkey = GetHashkey(in_grid);
    if (!_chunk_collection.ContainsKey(hashkey))
      return;

    Chunk chunk = _chunk_collection[hashkey];
    chunk.SetBlock(in_grid.y, in_block, id);

    // A block on a chunk face also marks the neighbouring node, because that node's border faces
    // depend on it. Neighbours outside the world are dropped later by RebuildNode.
    _bbox_rebuild.Encapsulate(in_grid);

    if (in_block.x == 0)
      _bbox_rebuild.Encapsulate(in_grid + new Vector3Int(-1, 0, 0));

    if (in_block.x == Project.ChunkEdge)
      _bbox_rebuild.Encapsulate(in_grid + new Vector3Int(+1, 0, 0));

    if (in_block.y == 0)
      _bbox_rebuild.Encapsulate(in_grid + new Vector3Int(0, -1, 0));

    if (in_block.y == Project.ChunkEdge)
      _bbox_rebuild.Encapsulate(in_grid + new Vector3Int(0, +1, 0));

    if (in_block.z == 0)
      _bbox_rebuild.Encapsulate(in_grid + new Vector3Int(0, 0, -1));

    if (in_block.z == Project.ChunkEdge)
      _bbox_rebuild.Encapsulate(in_grid + new Vector3Int(0, 0, +1));

    // A non-solid block cannot hold up foliage, so any foliage directly above is removed through a
    // recursive SetBlock and grass is flagged for a rebuild.
    BlockType t1 = LibraryBlocks.Lookup(id);
    if (t1.geometry == BlockType.Geometry.Solid)
      return;

    Vector3Int pos_above = new Vector3Int(pos_in.x, pos_in.y + 1, pos_in.z);
    Block b2 = GetBlock(pos_above.x, pos_above.y, pos_above.z);

    BlockType t2 = LibraryBlocks.Lookup(b2.id);
    if (t2.geometry == BlockType.Geometry.Foliage)
    {
      SetBlock(pos_above, 0);
      _force_rebuild_grass = true;
    }
  }

  public Block GetBlock(int x, int y, int z)
  {
    // CoordValidate returns a grid index and in-block index
    // that are guaranteed not to be out-of-bounds.
    Vector3Int grid_index;
    Vector3Int block_index;
    if (!CoordValidate(new Vector3Int(x, y, z), out grid_index, out block_index))
      return _void_block;

    int hashkey = GetHashkey(grid_index);
    if (!_chunk_collection.ContainsKey(hashkey))
      return _void_block;

    Chunk chunk = _chunk_collection[hashkey];
    // Only chunks in the Built state answer. Every other chunk yields the void block.
    if (chunk.state != Chunk.State.Built)
      return _void_block;

    if (chunk.state < Chunk.State.Built)
      return _void_block;

    if (chunk.GetNode(grid_index.y).state < Node.State.HaveData)
      return _void_block;

    return chunk.GetBlock(grid_index.y, block_index);
  }

  public bool GetColumn(int x, int y, int z, out Column col)
  {
    col = new Column();

    Vector3Int grid_index;
    Vector3Int block_index;
    if (!CoordValidate(new Vector3Int(x, y, z), out grid_index, out block_index))
      return false;

    int hashkey = GetHashkey(grid_index);
    if (!_chunk_collection.ContainsKey(hashkey))
      return false;

    Chunk chunk = _chunk_collection[hashkey];
    // Only x and z pick the column. y is used only to validate the coordinate.
    col = chunk.GetColumn(block_index.x, block_index.z);
    return true;
  }

  public bool ChunkAvailable(int x, int z)
  {
    int hashkey = GetHashkey(x, z);

    if (!_chunk_collection.ContainsKey(hashkey))
      return false;

    return true;
  }

  public Chunk GetChunk(int x, int z)
  {
    int hashkey = GetHashkey(x, z);
    if (!_chunk_collection.ContainsKey(hashkey))
      return null;

    return _chunk_collection[hashkey];
  }

  public Chunk GetChunkBounded(int x, int z)
  {
    // Out-of-range indices fall back to the nearest border chunk. Null still means that chunk is
    // not loaded.
    x = Mathf.Clamp(x, 0, chunkgrid - 1);
    z = Mathf.Clamp(z, 0, chunkgrid - 1);

    int hashkey = GetHashkey(x, z);
    if (!_chunk_collection.ContainsKey(hashkey))
      return null;

    return _chunk_collection[hashkey];
  }

  // ============================================================================
  // Then a jobsystem goes off setting up the chunks based on the world state.
  // In the editor, the world isn't playing at first, so it will do its setup automatically.
  // ============================================================================
  void Awake()
  {
    Application.targetFrameRate = 30;

    // The empty block stores a reference to a block with a faulty state
    // and can be passed outside the world in case of raycast etc.
    if (Singleton == null)
      Singleton = this;

    // Id 0 is what callers treat as empty, for example in the ground search in Init.
    _void_block.Set(0, 0);
  }

  public bool ReadyForJobs()
  {
    // A queue that was never given counts as ready.
    if (_job_queue != null && _job_queue.Count > 0)
      return false;

    return true;
  }

  public void GiveJobs(Job[] jobs)
  {
    // Queue is more appropriate for how its being used than a stack.
    _job_queue = new Queue(jobs);
  }

  /// <summary>
  /// Initializes a (2r+1)-square of chunks, then loads data and polygons one ring smaller, so every
  /// built chunk has loaded neighbours. Radius 2 gives 5x5 initialized and 3x3 built. All data
  /// loads before any polygons because border meshes read neighbour data.
  /// </summary>
  private void Preload(Vector2Int center, int radius)
  {
    for (int x = -radius; x <= radius; x++)
    {
      for (int y = -radius; y <= radius; y++)
      {
        InitChunk(center.x + x, center.y + y);
      }
    }

    // Generating requires 2 blocks around a chunk.
    radius -= 1;
    for (int x = -radius; x <= radius; x++)
    {
      for (int y = -radius; y <= radius; y++)
      {
        // InitChunk skips cells outside the world, so without this check the dictionary indexer
        // would throw here.
        if (!GridValid(new Vector3Int(center.x + x, 0, center.y + y)))
          continue;
        int hashkey = GetHashkey(center.x + x, center.y + y);
        _chunk_collection[hashkey].PreloadData();
      }
    }

    for (int x = -radius; x <= radius; x++)
    {
      for (int y = -radius; y <= radius; y++)
      {
        if (!GridValid(new Vector3Int(center.x + x, 0, center.y + y)))
          continue;
        int hashkey = GetHashkey(center.x + x, center.y + y);
        _chunk_collection[hashkey].PreloadPolygons();
      }
    }
  }

  private void Term()
  {
    INIParser ini = new INIParser();
    // Saves time and the player's position and view. Init reads these back when the world is next
    // entered.
    ini.Open(save_location + "world.ini");
    ini.WriteValue("World", "GameTime", game_time);
    ini.WriteValue("World", "PlayerPosition", Player.Singleton.Position().ToString());
    ini.WriteValue("World", "PlayerView", Player.Singleton.ViewAngle().ToString());
    ini.Close();

    running = false;
    Visibility.StopThread();

    foreach (KeyValuePair<int, Chunk> item in _chunk_collection)
    {
      Chunk chunk = item.Value;
      chunk.OfferSave();
    }
  }

  public void Init()
  {
    // The seed is zero-padded to 8 digits. Seed 42 gives "World00000042/".
    save_location = Application.persistentDataPath + "/World" + Seed.ToString("D8") + "/";
    Directory.CreateDirectory(save_location);

    INIParser ini = new INIParser();
    ini.Open(save_location + "world.ini");
    game_time = (float)ini.ReadValue("World", "GameTime", 0.0);

    _chunk_pool = new Queue();
    _chunk_collection = new Dictionary<int, Chunk>();

    // Set the size of the world and its elements.
    if (Application.isPlaying)
      chunkgrid = ChunkGridPlay;
    else
      chunkgrid = ChunkGridEdit;

    top_of_world = Project.ChunkHeight * Project.ChunkSize;

    Console singleton_console = UnityEngine.Object.FindObjectOfType<Console>();
    singleton_console.Init();

    Console.Message("World:: Initializing world of " + chunkgrid
      + "x" + chunkgrid + " chunks, with " + Project.ChunkHeight + " nodes per chunk.");

    // ===============
    LibraryModels singleton_models = UnityEngine.Object.FindObjectOfType<LibraryModels>();
    singleton_models.Init();

    LibraryBlocks singleton_blocks = UnityEngine.Object.FindObjectOfType<LibraryBlocks>();
    singleton_blocks.Init();

    Console.Message($"Initializing biome library...");
    LibraryBiomes singleton_biomes = UnityEngine.Object.FindObjectOfType<LibraryBiomes>();
    singleton_biomes.Init();

    PolyBuilder singleton_polybuilder = UnityEngine.Object.FindObjectOfType<PolyBuilder>();
    singleton_polybuilder.Init();

    // ===============
    // New world setup.
    // ===============
    LibraryStrata singleton_strata = UnityEngine.Object.FindObjectOfType<LibraryStrata>();
    singleton_strata.Init();

    Player singleton_player = UnityEngine.Object.FindObjectOfType<Player>();
    singleton_player.Init();

    Rando singleton_random = UnityEngine.Object.FindObjectOfType<Rando>();
    singleton_random.Init(Seed);

    Environment singleton_environment = UnityEngine.Object.FindObjectOfType<Environment>();
    singleton_environment.Init();

    grass = GetComponent<Grass>();
    grass.Init();

    // ==============
    // Build a biome grid
    // ==============
    _biome_grid = new Biome[chunkgrid / BiomeGrid, chunkgrid / BiomeGrid];

    // Weight the chance of biomes by their recurrence values.
    List<int> biome_probability = new List<int>();
    for (int biome = 0; biome < LibraryBiomes.BiomeCount(); biome++)
    {
      Biome b = LibraryBiomes.BiomeGet(biome);
      for (int i = 0; i < b.probability; i++)
        biome_probability.Add(biome);
    }

    for (int x = 0; x < chunkgrid / BiomeGrid; x++)
    {
      for (int z = 0; z < chunkgrid / BiomeGrid; z++)
      {

        int rand = Rando.Range(0, biome_probability.Count);
        int biome_index = biome_probability[rand];

        _biome_grid[x, z] = LibraryBiomes.BiomeGet(biome_index);
      }
    }
    // ==============
    // ==============

    if (Application.isPlaying)
    {
      // Spawn the player near the center of the world.
      Console.Message("World:: Spawning player.");
      // Default spawn is the middle of the centre chunk. Chunkgrid 8 gives chunk 4, so x = 4 *
      // ChunkSize + ChunkSize / 2, and the same value is used for z.
      int player_start_cp_x = chunkgrid / 2;
      float player_start_x = player_start_cp_x * Project.ChunkSize + (Project.ChunkSize / 2);

      string view_string = ini.ReadValue("World", "PlayerView", Vector2.zero.ToString());
      Vector2 new_view = Vector2Extensions.FromString(view_string);

      Vector3 player_start_pos = new Vector3(player_start_x, 0.0f, player_start_x);

      // A saved position overrides the default. A fresh world uses the centre.
      string position_string = ini.ReadValue("World", "PlayerPosition", player_start_pos.ToString());

      player_start_pos = Vector3Extensions.FromString(position_string);
      Vector2Int start_cell = new Vector2Int((int)player_start_pos.x / Project.ChunkSize, (int)player_start_pos.z / Project.ChunkSize);
      Preload(start_cell, 2);


      // Move downward until we find terrain
      int ground_level = top_of_world;
      // Scans down for the first non-empty block, so the spawn lands just above the terrain. y = 0
      // is never tested, and if nothing is found ground_level stays at top_of_world.
      for (int y = top_of_world - 1; y > 0; y--)
      {
        if (GetBlock((int)player_start_pos.x, y, (int)player_start_pos.z).id != 0)
        {
          ground_level = y + 1;
          break;
        }
      }
      player_start_pos.y = ground_level + 1;
      Player.Singleton.Spawn(player_start_pos);
      Player.Singleton.ViewAngleSet(new_view);
    }
    else
    {
      // Limits generation to nodes in [TestChunkMin, TestChunkMax], clamped to [0, ChunkHeight].
      int min_node = Mathf.Max(0, TestChunkMin);
      int max_node = Mathf.Min(Project.ChunkHeight, TestChunkMax);

      // Preload all the data first.
      // The full data being loaded is required for building
      // meshes on the chunk borders.
      for (int x = 0; x < chunkgrid; x++)
      {
        for (int z = 0; z < chunkgrid; z++)
        {
          InitChunk(x, z);
        }
      }

      for (int x = 0; x < chunkgrid; x++)
      {
        for (int z = 0; z < chunkgrid; z++)
        {
          int hashkey = GetHashkey(x, z);
          _chunk_collection[hashkey].BuildData();
          _chunk_collection[hashkey].Generate(min_node, max_node);
        }
      }

      // The polygons come later, as the user might be entering game mode rather
      // than edit mode.
      for (int x = 0; x < chunkgrid; x++)
      {
        for (int z = 0; z < chunkgrid; z++)
        {
          int hashkey = GetHashkey(x, z);
          _chunk_collection[hashkey].Build(min_node, max_node);
          _chunk_collection[hashkey].MakeLive(min_node, max_node);
        }
      }
    }

    grass.Build();
    grass.MakeLive();

    Environment.Preheat();
  }

  public Biome BiomeFromGrid(int grid_x, int grid_z)
  {
    // The clamp covers neighbour lookups such as x - 1 at x = 0, and chunks past the last full
    // biome cell when chunkgrid is not a multiple of BiomeGrid.
    int biome_x = Mathf.Clamp(grid_x / BiomeGrid, 0, _biome_grid.GetLength(0) - 1);
    int biome_z = Mathf.Clamp(grid_z / BiomeGrid, 0, _biome_grid.GetLength(1) - 1);
    return _biome_grid[biome_x, biome_z];
  }

  private void InitChunk(int x, int y)
  {
    // The result is 0 when the west or south neighbour has a different geography, and 1 otherwise.
    float boundary = 1.0f;
    if (!GridValid(new Vector3Int(x, 0, y)))
      return;

    Chunk new_chunk;
    if (_chunk_pool.Count > 0)
    {
      new_chunk = (Chunk)_chunk_pool.Dequeue();
      new_chunk.gameObject.transform.parent = WorldContainer.transform;
    }
    else
    {
      GameObject obj = new GameObject();
      new_chunk = obj.AddComponent<Chunk>();
      obj.transform.parent = WorldContainer.transform;
    }

    Biome biome = BiomeFromGrid(x, y);
    if (biome.geography != BiomeFromGrid(x - 1, y).geography)
      boundary = 0.0f;
    if (biome.geography != BiomeFromGrid(x, y - 1).geography)
      boundary = 0.0f;

    // Position normalized to [0, 1). With chunkgrid 8, chunk 2 gives 0.25.
    float in_x = (float)x / chunkgrid;
    float in_z = (float)y / chunkgrid;

    // Initializes the chunk with a pooled object.
    new_chunk.Init(new Vector2Int(x, y), biome, boundary, in_x, in_z);
    // Dictionary.Add throws if the chunk is already present, so each cell may be initialized only
    // once until it is retired.
    _chunk_collection.Add(GetHashkey(x, y), new_chunk);
  }

  private void ChunkRetire(int x, int y)
  {
    int hashkey = GetHashkey(x, y);
    Chunk chunk = _chunk_collection[hashkey];

    // The chunk is parked under the pool container so that InitChunk can reuse it instead of
    // creating a new GameObject.
    chunk.transform.parent = PoolContainer.transform;
    chunk.transform.position = Vector3.zero;
    chunk.Retire();

    _chunk_collection.Remove(hashkey);
    _chunk_pool.Enqueue(chunk);
  }

  void OnApplicationQuit()
  {
    Term();
  }

  void Start()
  {
    _bbox_rebuild = new Bbox();

    // Destroys chunk objects already under the container before Init runs in the first Update.
    foreach (Transform child in WorldContainer.gameObject.transform)
    {
      if (child.gameObject != null)
        Destroy(child.gameObject);
    }
  }

  void Update()
  {
    // Waiting until the first update to make sure everything
    // initialized properly, i.e. console etc.
    if (!ready)
    {
      Init();
      ready = true;
      running = true;
      Visibility.StartThread();
    }

    if (!Console.Visible())
    {
      // Game time stands still while the console is open.
      game_time += Time.deltaTime;
    }

    // Rebuild the polygons of nodes which are being modified.
    if (!_bbox_rebuild.empty)
    {
      // The box is inclusive on both ends. RebuildNode skips cells that are invalid or not loaded.
      for (int x = _bbox_rebuild.min.x; x <= _bbox_rebuild.max.x; x++)
        for (int y = _bbox_rebuild.min.y; y <= _bbox_rebuild.max.y; y++)
          for (int z = _bbox_rebuild.min.z; z <= _bbox_rebuild.max.z; z++)
            RebuildNode(new Vector3Int(x, y, z));

      if (_force_rebuild_grass)
      {
        // Building grass locks the grass object against other code that locks it.
        lock (grass)
        {
          grass.Build();
          grass.MakeLive();
        }

        _force_rebuild_grass = false;
      }

      // Resets the box so the next frame starts with nothing marked.
      _bbox_rebuild = new Bbox();
    }

    // Execute the job system.
    if (_job_queue != null && _job_queue.Count > 0)
    {
      Job job = (Job)_job_queue.Dequeue();
      switch (job.Description)
      {
        case Job.JobDescription.InitializeChunk:
          Vector3Int grid = job.Grid;
          InitChunk(grid.x, grid.z);
          break;
        case Job.JobDescription.MakeLive:
          Vector3Int g = job.Grid;

          int hashkey = GetHashkey(g);
          // The indexer throws if the chunk was never initialized or has been retired.
          Chunk chunk = _chunk_collection[hashkey];

          if (chunk.changed)
          {
            chunk.Save();
          }

          chunk.GetNode(g.y).MakeLive();
          break;
        case Job.JobDescription.UpdateFoliage:
          grass.MakeLive();
          break;
        case Job.JobDescription.Retire:
          Vector3Int h = job.Grid;
          ChunkRetire(h.x, h.z);
          break;
      }
    }
  }

  void OnValidate()
  {
    if (Singleton == null)
      Singleton = this;

    _void_block.Set(0, 0);

    // Rounds each size down to a multiple of 4, with a minimum of 4. So 10 becomes 8, and 3
    // becomes 0 and then 4.
    ChunkGridEdit -= ChunkGridEdit % 4;
    ChunkGridPlay -= ChunkGridPlay % 4;

    ChunkGridEdit = Mathf.Max(ChunkGridEdit, 4);
    ChunkGridPlay = Mathf.Max(ChunkGridPlay, 4);
  }
}
