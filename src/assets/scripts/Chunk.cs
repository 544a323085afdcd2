/*
 * Keeps one square column of the world: per-column terrain data plus a vertical stack of Node
 * objects that hold the blocks. Init places the chunk and its nodes, then tries to restore
 * everything from a per-chunk cache file and only falls back to fresh parameters when that fails.
 * Once its +x, +z and diagonal neighbours exist, BuildData blends their strength and foliage
 * colour into the columns. PreloadData and PreloadPolygons, or the ranged Generate, Build and
 * MakeLive calls, then push each node from data to polygons to live. Save and Load share one
 * binary layout, and Retire saves any edits before releasing the nodes and arrays.
 */
using UnityEngine;

/*
  Chunk represents a region of static blocks.
  
  It manages sub-objects corresponding to slices of the chunk (nodes)
  Each node has a staging pipeline, with data being built separately from meshes
  Data is only built for Nodes near the playing character.
  Meshes are only built for nodes near data to be rendered.

*/

public class Chunk : MonoBehaviour
{
  /// <summary>
  /// Chunk coordinate on the grid; _origin_world is this times ChunkSize, so grid (2,3) sits at
  /// world (2*ChunkSize, 0, 3*ChunkSize).
  /// </summary>
  Vector2Int _origin_grid;
  Vector3 _origin_world;
  /// <summary>
  /// One Node per vertical slice, indexed 0..ChunkHeight-1; the same Node objects are reused when
  /// Init is called again.
  /// </summary>
  Node[] _node;
  float _geography_strength;
  Color _foliage_color;
  /// <summary>
  /// Debug box that Update draws every frame, coloured by state.
  /// </summary>
  Bounds _bounds;
  
  public Column[,] column { get; private set; }
  public bool changed { get; private set; }
  public State state { get; private set; }
  public Biome   biome { get; private set; }
  public float  temperature { get; private set; }
  public float  moisture { get; private set; }
  public Color FoliageColor { get { return _foliage_color; } }
  public float GeographyStrength { get { return _geography_strength; } }
  
  public Column GetColumn(int x, int z) { return column[x,z]; }
  public Node GetNode(int index) { return _node[index]; }
  public Block GetBlock(int unit, Vector3Int pos) { return _node[unit].GetBlock(pos); }
  /// <summary>
  /// Setting changed is what lets OfferSave and Retire write the edit to disk later.
  /// </summary>
  public void SetBlock(int unit, Vector3Int pos, ushort id) { _node[unit].SetBlock(pos, id); changed = true; }

  public void Update()
  {
    Color c = Color.cyan;
    switch(state)
    {
      case State.Invalid: c = Color.grey;   break;
      case State.Initialized: c = Color.yellow;   break;
      case State.Built: c = Color.green;   break;
      case State.MarkedForRetire: c = Color.red;    break;
      case State.Retired: c = Color.black;   break;
    }
    _bounds.Render(c);
  }

  /// <summary>
  /// Load() builds its filename from _origin_grid, so this depends on _origin_grid already holding
  /// v; Init sets it before calling here. On success the chunk is marked Built without running
  /// BuildData.
  /// </summary>
  public bool Load(Vector2Int v)
  {
    if (!Load()) { return false; }   // can't find the cache, or isn't the right sort of cache.
    
    _origin_grid = v;
    _origin_world = new Vector3(_origin_grid.x, 0f, _origin_grid.y) * Project.ChunkSize;
    transform.position = _origin_world;
    name = string.Format("Chunk {0}x{1}", v.x, v.y);
    
    // encapsulate the center, and the opposite corner, to give us a bounding box shaped '|__|'
    _bounds = BoundsExtensions.Clear();
    _bounds.Encapsulate(_origin_world);
    _bounds.Encapsulate(_origin_world + new Vector3(Project.ChunkSize, World.Singleton.top_of_world, Project.ChunkSize));
    // Bounds.Expand with a negative amount shrinks the box, by 0.5 in total along each axis.
    _bounds.Expand(-0.5f);  // smidge too wide, probably because of the visualization
    
    state = State.Built;
    return true;
  }
  
  public void Init(Vector2Int v, Biome b, float geography_strength, float moist, float temp)
  {
    _origin_grid = v;
    _origin_world = new Vector3(_origin_grid.x, 0f, _origin_grid.y) * Project.ChunkSize;
    transform.position = _origin_world;
    name = string.Format("Chunk {0}x{1}", v.x, v.y);
    
    // encapsulate the center, and the opposite corner, to give us a bounding box shaped '|__|'
    _bounds = BoundsExtensions.Clear();
    _bounds.Encapsulate(_origin_world);
    _bounds.Encapsulate(_origin_world + new Vector3(Project.ChunkSize, World.Singleton.top_of_world, Project.ChunkSize));
    _bounds.Expand(-0.5f);  // smidge too wide, probably because of the visualization

    biome = b;
    if (_node == null)
    {
      _node = new Node[Project.ChunkHeight];
      for(int i = 0; i < Project.ChunkHeight; i++)
      {
        GameObject go = new GameObject();
        _node[i] = go.AddComponent<Node>();
      }
    }
    
    // Nodes must be initialized before any load attempt, because Load() hands block arrays to
    // _node[index].
    for(int i = 0; i < Project.ChunkHeight; i++)
    {
      _node[i].Init(this, new Vector3Int(_origin_grid.x, i, _origin_grid.y));
    }
    
    // A short read throws EndOfStreamException, which is an IOException, so a truncated file falls
    // through to the values passed in.
    try { if (Load(v)) { return; } }
    catch (System.IO.IOException) { }   // a truncated cache: generate anew
    
    moisture = moist;
    temperature = temp;
    Color base_color;
    if (b.foliage_color_override)
    {
      base_color = b.foliage_color;
    }
    else
    {
      base_color = Environment.FoliageColor(temperature, moisture);
    }

    _geography_strength = geography_strength;
    _foliage_color = base_color;
    state = State.Initialized;   //if we need to modify this later, ReadData/WriteData/ReadMesh/WriteMesh/State.
  }
  
  /// <summary>
  /// BuildData reads GeographyStrength and FoliageColor from these three neighbours, so it must not
  /// run until all of them exist.
  /// </summary>
  public bool ReadyToBuildData()
  {
    // it reads an extra column and row beyond the building region: no more.
    if(World.Singleton.GetChunkBounded(_origin_grid.x + 1, _origin_grid.y) == null) { return false; }
    if(World.Singleton.GetChunkBounded(_origin_grid.x, _origin_grid.y + 1) == null) { return false; }
    if(World.Singleton.GetChunkBounded(_origin_grid.x + 1, _origin_grid.y + 1) == null) { return false; }

    return true;
  }
  
  /// <summary>
  /// Precondition: ReadyToBuildData() returned true, because the neighbour lookups below are used
  /// without null checks.
  /// </summary>
  public void BuildData()
  {
    column = new Column[Project.ChunkSize,Project.ChunkSize];
    int seed = World.Singleton.Seed;
    Color col_x_0_z_0, col_x_1_z_0, col_x_0_z_1, col_x_1_z_1;
    
    float strength_0_0 = GeographyStrength;
    float strength_1_0 = World.Singleton.GetChunkBounded(_origin_grid.x+1,_origin_grid.y).GeographyStrength;
    float strength_0_1 = World.Singleton.GetChunkBounded(_origin_grid.x,_origin_grid.y+1).GeographyStrength;
    float strength_1_1 = World.Singleton.GetChunkBounded(_origin_grid.x+1,_origin_grid.y+1).GeographyStrength;
    
    col_x_0_z_0 = FoliageColor;
    col_x_1_z_0 = World.Singleton.GetChunkBounded(_origin_grid.x+1,_origin_grid.y).FoliageColor;
    col_x_0_z_1 = World.Singleton.GetChunkBounded(_origin_grid.x,_origin_grid.y+1).FoliageColor;
    col_x_1_z_1 = World.Singleton.GetChunkBounded(_origin_grid.x+1,_origin_grid.y+1).FoliageColor;
    
    for(int i = 0; i < Project.ChunkSize; i++)
    {
      // x_bilinear runs from 0 up to (ChunkSize-1)/ChunkSize and never reaches 1. The neighbour's
      // own value therefore first appears at its i = 0, which keeps the blend continuous across
      // the border. With strengths 0 and 1 and i = ChunkSize/2, x0 is 0.5.
      float x_bilinear = (float)i / Project.ChunkSize;
      for(int j = 0; j < Project.ChunkSize; j++)
      {
        float z_bilinear = (float)j / Project.ChunkSize;
        float x0 = Mathf.Lerp(strength_0_0, strength_1_0, x_bilinear);
        float x1 = Mathf.Lerp(strength_0_1, strength_1_1, x_bilinear);
        float z_blender = Mathf.Lerp(x0, x1, z_bilinear);
        
        // Jitter of up to ±0.25 on the colour blend position roughens the colour edges. Color.Lerp
        // clamps t, so a t of -0.2 acts as 0 and a t of 1.2 acts as 1.
        float noise_x = Rando.Rangef(-0.25f, 0.25f);
        float noise_z = Rando.Rangef(-0.25f, 0.25f);
        
        Color x_color_0 = Color.Lerp(col_x_0_z_0, col_x_1_z_0, x_bilinear + noise_x);
        Color x_color_1 = Color.Lerp(col_x_0_z_1, col_x_1_z_1, x_bilinear + noise_x);
        Color mixed = Color.Lerp(x_color_0, x_color_1, z_bilinear + noise_z);
        
        column[i,j].biome_strength = z_blender;
        column[i,j].foliage_color = mixed;
        column[i,j].noise_random = Rando.Sample();
        // Each octave samples Perlin noise at world coordinates, so neighbouring chunks match at
        // their borders. Larger divisors give broader features, and the seed multiples shift each
        // octave to a different part of the noise field.
        column[i,j].noise_high  = Mathf.PerlinNoise((_origin_world.x + i) / 10f  + seed * 11, (_origin_world.z + j) / 10f  + seed * 7);
        column[i,j].noise_med   = Mathf.PerlinNoise((_origin_world.x + i) / 25f  + seed *  7, (_origin_world.z + j) / 25f  + seed * 11);
        column[i,j].noise_low   = Mathf.PerlinNoise((_origin_world.x + i) / 40f  + seed *  3, (_origin_world.z + j) / 40f  + seed * 13);
        column[i,j].noise_lowest= Mathf.PerlinNoise((_origin_world.x + i) / 100f + seed     , (_origin_world.z + j) / 100f + seed * 19);
      }
    }
    // Freshly generated columns are not yet on disk, so flag them for saving.
    changed = true;
    
    state = State.Built;
  }
  
  public void MarkForRetire()
  {
    state = State.MarkedForRetire;
  }
  
  public enum State
  {
    Invalid = 0,
    Initialized = 1,
    Built = 2,
    MarkedForRetire = 3,
    Retired = 4,
  }
  
  /// <summary>
  /// One file per chunk, named by grid coordinate and placed under the world's save location.
  /// </summary>
  string Filename()
  {
    string filename = string.Format("chunk{0}-{1}.dat", _origin_grid.x, _origin_grid.y);
    return World.Singleton.save_location + filename;
  }
  
  /// <summary>
  /// The cache is rejected unless its version, ChunkSize, ChunkHeight and seed all match the
  /// current ones. The rest must be read in exactly the order Save writes it: the header values,
  /// the chunk colour as RGB only, nine floats per column in i-then-j order, and node records
  /// ending with -1.
  /// </summary>
  bool Load()
  {
    if(!System.IO.File.Exists(Filename())) { return false; }
    if(World.Singleton.DisableCache) { return false; }
    
    using var source = System.IO.File.Open(Filename(), System.IO.FileMode.Open, System.IO.FileAccess.Read);
    System.IO.BinaryReader reader = new System.IO.BinaryReader(source);
    
    int format = reader.ReadInt32();
    if (format != Project.ChunkFileVersion) { reader.Close(); return false; }
    int size = reader.ReadInt32();
    if (size != Project.ChunkSize) { reader.Close(); return false; }
    int height = reader.ReadInt32();
    if (height != Project.ChunkHeight) { reader.Close(); return false; }
    int seed = reader.ReadInt32();
    if (seed != World.Singleton.Seed) { reader.Close(); return false; }
    
    string biome_name = reader.ReadString();
    biome = LibraryBiomes.BiomeGet(biome_name);
    _geography_strength = reader.ReadSingle();
    moisture = reader.ReadSingle();
    temperature = reader.ReadSingle();
    _foliage_color.r = reader.ReadSingle();
    _foliage_color.g = reader.ReadSingle();
    _foliage_color.b = reader.ReadSingle();
    column = new Column[Project.ChunkSize,Project.ChunkSize];
    for(int i = 0; i < Project.ChunkSize; i++)
    {
      for(int j = 0; j < Project.ChunkSize; j++)
      {
        column[i,j].foliage_color.r = reader.ReadSingle();
        column[i,j].foliage_color.g = reader.ReadSingle();
        column[i,j].foliage_color.b = reader.ReadSingle();
        column[i,j].noise_high = reader.ReadSingle();
        column[i,j].noise_med = reader.ReadSingle();
        column[i,j].noise_low = reader.ReadSingle();
        column[i,j].noise_lowest = reader.ReadSingle();
        column[i,j].noise_random = reader.ReadSingle();
        column[i,j].biome_strength = reader.ReadSingle();
      }
    }
    // Only nodes that had blocks when saved appear here. The stored index says which slot each
    // record belongs to, so any missing slot keeps whatever Init gave it.
    while(true)
    {
      int node_index = reader.ReadInt32();
      if(node_index == -1) { break; }
      int state = reader.ReadInt32();
      
      Block[,,] blocks = new Block[Project.ChunkSize, Project.ChunkSize, Project.ChunkSize];
      Stepper iter = new Stepper(Project.ChunkSize);
      // Stepper visits every cell of a ChunkSize cube in the same order Save used, reading a
      // ushort id and a byte of flags for each.
      while(iter.Loop())
      {
        ushort id = reader.ReadUInt16();
        byte flags = reader.ReadByte();
        blocks[iter.x, iter.y, iter.z].Set(id, flags);
      }
      _node[node_index].SetAllBlocks(blocks);
    }
    reader.Close();
    
    return true;
  }
  
  public void OfferSave()
  {
    if(changed) { Save(); }
  }
  
  // As presently designed, saving only makes sense for state == Built.
  public void Save()
  { 
    // With no columns, nothing has been built or loaded yet, so there is nothing to persist.
    if(column == null) { return; }
    
    var destination = System.IO.File.Open(Filename(), System.IO.FileMode.OpenOrCreate);
    System.IO.BinaryWriter writer = new System.IO.BinaryWriter(destination);
    
    // The header values are the ones Load() checks before accepting the file.
    writer.Write(Project.ChunkFileVersion);
    writer.Write(Project.ChunkSize);
    writer.Write(Project.ChunkHeight);
    writer.Write(World.Singleton.Seed);
    
    writer.Write(biome.name);
    writer.Write(_geography_strength);
    writer.Write(moisture);
    writer.Write(temperature);
    writer.Write(_foliage_color.r);
    writer.Write(_foliage_color.g);
    writer.Write(_foliage_color.b);
    
    for(int i = 0; i < Project.ChunkSize; i++)
    {
      for(int j = 0; j < Project.ChunkSize; j++)
      {
        writer.Write(column[i,j].foliage_color.r);
        writer.Write(column[i,j].foliage_color.g);
        writer.Write(column[i,j].foliage_color.b);
        writer.Write(column[i,j].noise_high);
        writer.Write(column[i,j].noise_med);
        writer.Write(column[i,j].noise_low);
        writer.Write(column[i,j].noise_lowest);
        writer.Write(column[i,j].noise_random);
        writer.Write(column[i,j].biome_strength);
      }
    }
    
    // Nodes with no block array are skipped entirely. Writing the index first lets Load() place
    // each record even when earlier slots are missing.
    for(int i = 0; i < Project.ChunkHeight; i++)
    {
      if(_node[i] == null) { continue; }
      
      Block[,,] blocks = _node[i].GetAllBlocks();
      if(blocks == null) { continue; }
      
      writer.Write(i);
      writer.Write((int)_node[i].state);
      Stepper iter = new Stepper(Project.ChunkSize);
      while(iter.Loop())
      {
        writer.Write(blocks[iter.x, iter.y, iter.z].id);
        writer.Write(blocks[iter.x, iter.y, iter.z].flags);
      }
    }
    // The -1 sentinel ends Load()'s node loop.
    writer.Write(-1);
    writer.Close();
    changed = false;
  }
  
  
  // When we enter the Retire state, we need to wrap things up by cleaning up our links to other systems: we don't need whatever Unity GameObjects and Components we had lying around.
  public void Retire()
  {
    if(changed) { Save(); }
    
    // Edits are saved first, before the nodes and columns they live in are released below.
    name = string.Format("Retired {0}x{1}", _origin_grid.x, _origin_grid.y);
    if(_node != null)
    {
      for(int i = 0; i < _node.Length; i++)
      {
        _node[i].Retire();
      }
    }
    // Bounds shrink to a small box around the chunk's position, so Update still draws the retired
    // chunk, in black.
    _bounds = BoundsExtensions.Clear();
    _bounds.Encapsulate(transform.position);
    _bounds.Expand(1f);
    // After this, any accessor that indexes column or _node can no longer be used on this chunk.
    column = null;
    _node = null;
    state = State.Retired;
  }
  
  // We could be initialized (just loaded) or already built; but we need Data in either world.
  public void PreloadData()
  {
    // State ordering matters here: Invalid and Initialized compare below Built. MarkedForRetire
    // and Retired compare above it, so they skip BuildData but still reach the node loop.
    if (state < State.Built && ReadyToBuildData())
    {
      BuildData();
    }
    if (state < State.Built)
    {
      return;
    }
    for(int i = 0; i < Project.ChunkHeight; i++)
    {
      if(_node[i].state == Node.State.Initialized)
      {
        _node[i].GenerateData();
      }
    }
  }
  
  /// <summary>
  /// Both checks run in one pass per node. The second reads the state left by the first, so a node
  /// that reaches HaveMesh from BuildPolygons is made live in the same call.
  /// </summary>
  public void PreloadPolygons()
  {
    for(int i = 0; i < Project.ChunkHeight; i++)
    {
      if(_node[i].state == Node.State.HaveData && _node[i].ReadyToBuildPolygons())
      {
        _node[i].BuildPolygons();
      }
      if(_node[i].state == Node.State.HaveMesh)
      {
        _node[i].MakeLive();
      }
    }
  }
  
  // Used by the frame-limited build process.
  public void Generate(int start, int end)
  {
    for(int i = start; i < end; i++)
    {
      _node[i].GenerateData();
    }
  }

  // Used by the frame-limited build process.
  public void Build(int start, int end)
  {
    for(int i = start; i < end; i++)
    {
      _node[i].BuildPolygons();
    }
  }

  // Used by the frame-limited build process.
  public void MakeLive(int start, int end)
  {
    for(int i = start; i < end; i++)
    {
      _node[i].MakeLive();
    }
  }

}
