	/*
	 * A node is one cubic ChunkSize block region of a chunk and moves through a fixed sequence of
	 * states. Init sets it up, GenerateData or SetAllBlocks supplies block data, BuildPolygons
	 * builds the mesh, and MakeLive puts it on the renderer and collider. GenerateData picks each
	 * block from strata geology, the chunk biome's surface shape and a cleared band. BuildPolygons
	 * emits a quad for each face of a non-empty block whose neighbour is not solid, reading across
	 * node edges through World, which is why ReadyToBuildPolygons first checks the six
	 * neighbouring nodes. Model blocks become entity requests that MakeLive turns into pooled
	 * Entity objects. SetBlock on a live node raises rebuild_required, which the next
	 * BuildPolygons clears.
	 */
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Rendering;
	using Priority_Queue;

	/*
	 * 	 Node		subspace of a chunk
	 *
	 * 	 1.	Chunk is 32x256x32,  if log2(Chunksize) is 5
	 *
	 * 	 2.	Node is a cube of logsize on each side
	 *
	 *	 3.	Nodize a chunk into 8x16x8 is 4x16x8 = 512 nodes per chunk,  4096 blocks in a node
	 *					block_in_chunk >> 12 == which node in the 512 per chunk grid
	 *		
	 * 	 4. World Y is block_in_chunk >> 10
	 *	 
	 *	 Chunk 1024  ( x1024x1024 max size ) is 1<<3 x 1<<3 x 1<<10  ( x8 x x8  maximum chunks )
	 */

	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	[RequireComponent(typeof(MeshCollider))]
	public class Node : MonoBehaviour
	{
		// parent chunk of this node

		Chunk _parent;

		// amble node state machine processing

		public enum State : int
		{
			/// <summary>
			/// Default value of the state property, held until Init runs.
			/// </summary>
			Invalid,
			Initialized, 	// has grid pos, exists in world
			HaveData,    	// block array created         this  holds generation for a node.
			HaveMesh,    	// polygon mesh built
			Live,     		// present on the renderer	    meshfilter, collider
			Retired, 	    // pre destruct cleanup
		}

		// polygon build object request packet

		struct EntityRequest
		{
			/// <summary>
			/// Node-local block coordinate; MakeLive adds origin_coords to make it world space.
			/// </summary>
			public Vector3Int pos;
			public string     model;
		}

		public State state { get; private set; }

		/// <summary>
		/// Set only by SetBlock on a Live node and cleared only by BuildPolygons.
		/// </summary>
		public bool rebuild_required { get; private set; }

		public Vector3Int origin_grid { get; private set; } // node coordinate  0 - 7 x 0 - 15 x 0 - 7

		/// <summary>
		/// origin_grid scaled by ChunkSize: grid (1,2,0) with ChunkSize 32 gives (32,64,0).
		/// </summary>
		public Vector3   origin_world { get; private set; } // node geometry coordinate (world space *size*)

		/// <summary>
		/// Integer copy of origin_world, used to address blocks in world space.
		/// </summary>
		public Vector3Int origin_coords { get; private set; }

		// sub node data 

		string _name;

		/// <summary>
		/// Indexed [x,y,z] with each axis in 0..ChunkSize-1; null before data exists and after
		/// Retire.
		/// </summary>
		Block[,,] _block;

		GenMesh  _genmesh;

		// entities inside this node

		public List<Entity> entities { get; private set; }

		/// <summary>
		/// Filled by BuildPolygons and consumed and nulled by MakeLive, so each MakeLive needs a
		/// BuildPolygons before it.
		/// </summary>
		List<EntityRequest> _entity_queue;


		// straight block access  pos is xyz  0-256  0-32  0-32

		public Block GetBlock(Vector3Int p) 
		{
			// No bounds or null check: p must be a local coordinate and data must exist.
			return  _block[p.x,p.y,p.z];
		}

		public void SetBlock(Vector3Int p, ushort id)
		{
			_block[p.x,p.y,p.z].Set(id,0);

			// Only a Live node is flagged, because earlier states will still build from the
			// current data.
			if (state == State.Live)
			{
				// needs nav & poly rebuild
				rebuild_required = true;
			}

		}


		//
		// external interface
		//

		public bool DataAvailable()
		{
			// True from HaveData onward through Live; false for Invalid, Initialized and Retired.
			if (state == State.HaveData)  return true;
			if (state == State.HaveMesh)  return true;
			
			if (state == State.Live)      return true; // more recent 

			return false;
		}

		public Block[,,] GetAllBlocks()
		{
			// Returns the node's own array, so writes through it change this node without raising
			// rebuild_required.
			return  _block;
		}

		public void SetAllBlocks(Block[,,] blocks)
		{
			// Keeps the caller's array and moves the state to HaveData from any previous state; a
			// node that was live has to be rebuilt and made live again to show the change.
			_block = blocks;
			state = State.HaveData; // overriding node gen
		}

		// end external interface

		public void Init(Chunk parent, Vector3Int grid_position)
		{
			_parent = parent;

			origin_grid = grid_position;

			origin_world = (Vector3)(origin_grid *  Project.ChunkSize);

			origin_coords = new Vector3Int((int)origin_world.x,
									       (int)origin_world.y,
									       (int)origin_world.z);

			// The name lists grid x, then z, then y.
			_name = string.Format("Node {0}x{1} #{2}", grid_position.x, grid_position.z, 	grid_position.y);

			this.name = _name;

			this.enabled = true;

			this.transform.parent = _parent.transform;

			this.transform.position = origin_world;

			// No block data yet; DataAvailable stays false until generation or SetAllBlocks.
			_block = null;
			
			state = State.Initialized;

			entities = new List<Entity>();
		}

		/// <summary>
		/// Picks a foliage id, directly when there is one choice, then drops it to 0 when the
		/// column's noise_random exceeds foliage_density × biome_strength. Density 0.5 and strength
		/// 0.8 give a threshold of 0.4, so noise 0.6 yields no grass.
		/// </summary>
		ushort RandomGrass(Biome local_biome, Column column)
		{
			ushort gid = 0;

			if (local_biome.foliage.Length == 0)
				return 0;

			if (local_biome.foliage.Length == 1)
				gid = local_biome.foliage[0];
			else gid = local_biome.foliage[Rando.Range(0,local_biome.foliage.Length)];

			if (column.noise_random > local_biome.foliage_density * column.biome_strength)
				gid = 0;

			return gid;
		}

		/// <summary>
		/// Same selection as RandomGrass, using the trees list and tree_density.
		/// </summary>
		ushort RandomTree(Biome local_biome, Column column)
		{
			ushort tid = 0;

			if (local_biome.trees.Length == 0)
				return 0;

			if (local_biome.trees.Length == 1)
				tid = local_biome.trees[0];
			else tid = local_biome.trees[Rando.Range(0,local_biome.trees.Length)];

			if (column.noise_random > local_biome.tree_density * column.biome_strength)
				tid = 0;

			return tid;
		}


		//
		// Data Generation
		//

		public void GenerateData()
		{
			Biome biome = _parent.biome;
 
 			// Always allocates a fresh grid, discarding any earlier data.
 			_block = new Block[Project.ChunkSize,Project.ChunkSize,Project.ChunkSize];

			ushort Grass  = LibraryBlocks.IdFromString("Grass");
			ushort Dirt   = LibraryBlocks.IdFromString("Dirt");
			ushort Stone  = LibraryBlocks.IdFromString("Stone"); 
			ushort Lava   = LibraryBlocks.IdFromString("Lava");
			ushort Granite= LibraryBlocks.IdFromString("Granite");
			ushort Water  = LibraryBlocks.IdFromString("Water");

			// Half the world width in blocks: ChunkSize 32 with chunkgrid 8 gives 128; the band
			// below is placed around this.
			int fence_height = (Project.ChunkSize * World.Singleton.chunkgrid ) / 2;


			Stepper step = new Stepper(Project.ChunkSize);

			while (step.Loop())
			{
				Vector3Int    pos   = new Vector3Int(step.x,step.y,step.z);

				// World-space height of this block.
				int      elevation  = (int)(step.y + origin_world.y);

				Column      column  = _parent.column[step.x,step.z]; 

				ushort gid = 0;

				_block[step.x,step.y,step.z] = new Block();


				// bedrock - make it flat

				if (elevation == 0)
				{
					// Only world y 0 is bedrock: Granite where noise_med is below 0.3, Lava
					// elsewhere.
					if (column.noise_med < 0.3f)
					{
						gid = Granite;
					}
					else gid = Lava;
				}
				else
				//
				// void -> bedrock 
				//
				{
					// add "depth strata" variance

					elevation += (int)( _parent.column[step.x,step.z].noise_high * 6.0f);

					// elevation has been raised by up to six blocks of noise_high, so strata
					// boundaries wobble: noise_high 0.5 adds 3.
					Strata  local_strata  = LibraryStrata.StrataFromElevation(elevation); // either height or depth are ok

					Strata.GeoLogic	 logic = local_strata.geo;

					// Underworld and Anastomotic sculptors get the offset elevation, while
					// Ramiform, Spongework and Network get the unoffset world y; Void leaves the
					// block as air.
					if (logic == Strata.GeoLogic.Underworld)
					{
						gid = Sculpt.UnderworldCaves(pos, elevation, _parent, local_strata);
					}
					
					if (logic == Strata.GeoLogic.Anastomotic)
					{
						gid = Sculpt.AnastomoticCaves(pos, elevation, _parent, local_strata);
					}
					
					if (logic == Strata.GeoLogic.Ramiform)
					{
						gid = Sculpt.RamiformCaves(pos, (int)(step.y + origin_world.y), _parent, local_strata);
					}

					if (logic == Strata.GeoLogic.Spongework)
					{
						gid = Sculpt.SpongeworkCaves(pos, (int)(step.y + origin_world.y),_parent, local_strata);
					}

					if (logic == Strata.GeoLogic.Network)
					{
						gid = Sculpt.NetworkCaves(pos, (int)(step.y + origin_world.y),_parent, local_strata);
					}

			//
			// biomes
			//

					if (local_strata.geo == Strata.GeoLogic.Surface)
					{
						// The biome's geography chooses the surface sculptor; a geography not
						// listed leaves info Void, which becomes air.
						Sculpt.SurfaceInfo info = Sculpt.SurfaceInfo.Void;

						if (biome.geography == Geography.Field)
						{
							info = Sculpt.SurfaceField(pos, (int)(pos.y + origin_world.y), _parent, local_strata);
						}
						else
						if (biome.geography == Geography.Mesa)
						{
							info = Sculpt.SurfaceMesa(pos, (int)(pos.y + origin_world.y), _parent, local_strata);
						}
						else	
						if (biome.geography == Geography.Spikes)
						{
							info = Sculpt.SurfaceSpike(pos, (int)(pos.y + origin_world.y), _parent, local_strata);
						}
						else	
						if (biome.geography == Geography.Crater)
						{
							info = Sculpt.SurfaceCrater(pos, (int)(pos.y + origin_world.y), _parent, local_strata);
						}
						else	
						if (biome.geography == Geography.Mountain)
						{
							info = Sculpt.SurfaceMountain(pos, (int)(pos.y + origin_world.y), _parent, local_strata);
						}
						else	
						if (biome.geography == Geography.Ravine)
						{
							info = Sculpt.SurfaceRavine(pos, (int)(pos.y + origin_world.y), _parent, local_strata);
						}
						else	
						if (biome.geography == Geography.Hills)
						{
							info = Sculpt.SurfaceHills(pos, (int)(pos.y + origin_world.y), _parent, local_strata);
						}

						if (info == Sculpt.SurfaceInfo.Void)
						{
							gid = 0;	
						}
						else
						if (info == Sculpt.SurfaceInfo.Dirt)
						{
							gid = Dirt;
						}
						else
						if (info == Sculpt.SurfaceInfo.Stone)
						{
							gid = Stone;
						}
						else
						if (info == Sculpt.SurfaceInfo.Grass)
						{
							gid = Grass;
						}
						else
						if (info == Sculpt.SurfaceInfo.Water)
						{
							gid = Water;
						}
						else
						if (info == Sculpt.SurfaceInfo.Foliage)
						{
							// A tree is tried only where x+y+z is a multiple of 4, and grass is
							// tried whenever no tree was chosen: (1,2,1) sums to 4 and tries a
							// tree first.
							if ((step.x+step.y+step.z)%4 == 0)
							{
								gid = RandomTree(biome,column);
							}

							if (gid == 0)
								gid = RandomGrass(biome,column);
						}
					}

					//
					// near the middle z line cut a band clear above a height that rises toward the middle x
					//

					int wx = (int)(step.x +  origin_world.x);
					int wz = (int)(step.z +  origin_world.z);

					// noise_low shifts the band's z centre by up to 20 blocks per column.
					int fmod = (int)(_parent.column[step.x,step.z].noise_low * 20.0f);

					int fmid = fence_height + fmod;
			// The cut height peaks at 100 at the middle x and drops one per block away from it.
			// Once it is below -50 it jumps to 200: with fence_height 128, wx 128 gives 100, wx 28
			// gives 0, and wx 300 gives 200.
			int ht = 100 - Mathf.Abs(wx-fence_height);
			if (ht < -50)  ht = 200;
					// Columns within three blocks of fmid, seven wide, lose every block whose
					// offset elevation is above the cut height.
					if (Mathf.Abs(wz - fmid) < 4 )
 			{
			if (elevation > ht)
					gid = 0;
			}
				}

				// Every cell is written, with id 0 as air.
				_block[step.x,step.y,step.z].Set(gid,0);
			}

			// Data is complete, so neighbours may now read this node through World.
			state = State.HaveData;
		}

		//
		// poly building interface
		//

		BlockType GetLocalBlockType(int x, int y, int z)
		{
			return LibraryBlocks.Lookup(_block[x,y,z].id);
		}

		BlockType GetRemoteBlockType(int world_x, int world_y, int world_z)
		{
			// Used only for faces on the node boundary, where the neighbour lies in another node.
			return LibraryBlocks.Lookup(World.Singleton.GetBlock(world_x, world_y, world_z).id);
		}


		//
		//  returns true if data set is available to complete a full build of polys
		//

		public bool ReadyToBuildPolygons()
		{
			// Checks each face neighbour that exists inside the grid: y within 0..ChunkHeight-1,
			// and x and z within 0..chunkgrid-1. Nodes on the world edge skip the missing sides,
			// and any neighbour without data delays the build.
			if (origin_grid.y > 0)
			{
				if (!World.Singleton.NodeDataAvailable(origin_grid + new Vector3Int(0,-1,0))) 	
				{
					return false;
				}
			}
			
			if (origin_grid.y < Project.ChunkHeight-1)
			{
				if (!World.Singleton.NodeDataAvailable(origin_grid + new Vector3Int(0, 1,0))) 	
				{
					return false;
				}
			}

			if (origin_grid.x < (World.Singleton.chunkgrid-1))
			{
				if (!World.Singleton.NodeDataAvailable(origin_grid + new Vector3Int(1, 0,0)))	
				{
					return false;
				}
			}
				

			if (origin_grid.x > 0)
			{
				if (!World.Singleton.NodeDataAvailable(origin_grid + new Vector3Int(-1,0,0)))	
				{
					return false;
				}
			}

			if (origin_grid.z < (World.Singleton.chunkgrid-1))
			{
				if (!World.Singleton.NodeDataAvailable(origin_grid + new Vector3Int(0, 0, 1)))	
				{
					return false;
				}
			}
			
			if (origin_grid.z > 0)
			{
				if (!World.Singleton.NodeDataAvailable(origin_grid + new Vector3Int(0, 0,-1)))	
				{
					return false;
				}
			}
			
			return true;
		}


		public void BuildPolygons()
		{
			// Each build starts from an empty mesh and an empty entity queue.
			_genmesh = new GenMesh();

			BlockType directed;

			Stepper step  = new Stepper(Project.ChunkSize);

			_entity_queue = new List<EntityRequest>();

			while (step.Loop())
			{
				// Id 0 is air and produces nothing.
				if (_block[step.x,step.y,step.z].id == 0)
					continue;

				BlockType center = LibraryBlocks.Lookup(_block[step.x,step.y,step.z].id);

				Vector3 		block_space_pos = new Vector3(step.x,step.y,step.z);
				Vector3Int 		world_space_pos = origin_coords + new Vector3Int(step.x,step.y,step.z);

				// The column's foliage colour is passed to every quad of this block.
				Color foliage_color = _parent.column[step.x,step.z].foliage_color;

                //
                //  Foliage
                //

                if (center.geometry == BlockType.Geometry.Foliage)
                {
                    // Foliage blocks get no quads from this method.
                    continue;
                }

				//
				//  3d Model
				//

				if (center.geometry == BlockType.Geometry.Model)
				{
					// Model blocks become entity requests instead of quads, and those without
					// model data are skipped.
					if (center.model == null)
					{
						continue;
					}

					EntityRequest entity = new EntityRequest();

					entity.model = center.model.Name();
					entity.pos   = new Vector3Int(step.x,step.y,step.z);

					_entity_queue.Add(entity);

					continue;
				}

                //
                //  Solid Block
                //

                if (step.y < Project.ChunkSize-1)
				{
					// At the top layer of the node the neighbour is read from the node above
					// through World.
					directed = GetLocalBlockType(step.x,step.y+1,step.z);
				}
				else directed = GetRemoteBlockType(world_space_pos.x,world_space_pos.y+1,world_space_pos.z);

				// A face is emitted only when its neighbour is not Solid, so faces between two
				// solid blocks are culled; air, foliage and model neighbours all expose the face.
				if (directed.geometry != BlockType.Geometry.Solid)
				{
					PolyBuilder.AddQuad(_genmesh, block_space_pos,  AxisDirection.up, 
					                    new Vector2Int(step.x,step.z),
										center.Atlas(BlockType.Face.Top), foliage_color);
				}

				if (step.y > 0)
				{
					directed = GetLocalBlockType(step.x,step.y-1,step.z);
				}
				else directed = GetRemoteBlockType(world_space_pos.x,world_space_pos.y-1,world_space_pos.z);		

				if (directed.geometry != BlockType.Geometry.Solid)
				{
					// The underside at world y 0 is never built.
					if (world_space_pos.y  > 0)
						PolyBuilder.AddQuad(_genmesh, block_space_pos, AxisDirection.down,
					                    new Vector2Int(step.x,step.z),
										center.Atlas(BlockType.Face.Bottom), foliage_color);
				}

				if (step.x < Project.ChunkSize-1)
				{
					directed = GetLocalBlockType(step.x+1,step.y,step.z);
				}
				else directed = GetRemoteBlockType(world_space_pos.x+1, world_space_pos.y, origin_coords.z+step.z);	

				if (directed.geometry != BlockType.Geometry.Solid)
				{
					// The Vector2Int gives the face's in-plane block coordinates: (x,z) for up and
					// down, (z,y) for left and right, (x,y) for back and forward.
					PolyBuilder.AddQuad(_genmesh, block_space_pos,  AxisDirection.right, 
					         			new Vector2Int(step.z,step.y),
					                    center.Atlas(BlockType.Face.Sides), foliage_color);
				}

				if (step.x > 0)
				{
					directed = GetLocalBlockType(step.x-1,step.y,step.z);
				}
				else directed = GetRemoteBlockType(world_space_pos.x-1,world_space_pos.y,world_space_pos.z);	

				if (directed.geometry != BlockType.Geometry.Solid)
				{
					PolyBuilder.AddQuad(_genmesh, block_space_pos,  AxisDirection.left,  
					         			new Vector2Int(step.z,step.y),
					                    center.Atlas(BlockType.Face.Sides), foliage_color);
				}

				if (step.z > 0)
				{
					directed = GetLocalBlockType(step.x,step.y,step.z-1);
				}
				else directed = GetRemoteBlockType(world_space_pos.x,world_space_pos.y,world_space_pos.z-1); 	

				if (directed.geometry != BlockType.Geometry.Solid)
				{
					PolyBuilder.AddQuad(_genmesh, block_space_pos,  AxisDirection.back,  
					         			new Vector2Int(step.x,step.y),
					                    center.Atlas(BlockType.Face.Sides), foliage_color);
				}

				if (step.z < Project.ChunkSize-1)
				{
					directed = GetLocalBlockType(step.x,step.y,step.z+1);
				}
				else directed = GetRemoteBlockType(world_space_pos.x,world_space_pos.y,world_space_pos.z+1);	

				if (directed.geometry != BlockType.Geometry.Solid)
				{
					PolyBuilder.AddQuad(_genmesh, block_space_pos,  AxisDirection.forward,  
					         			new Vector2Int(step.x,step.y),
					                    center.Atlas(BlockType.Face.Sides), foliage_color);
				}
			}

			// The mesh now reflects the current data, so any pending rebuild request is cleared.
			state = State.HaveMesh;

			rebuild_required = false;
		}

		//
		//	data is in core and polygons are built
		//
		//	instance things now and prepare to render
		//

		public void MakeLive()
		{
			// Runs only after a build. It destroys the old shared mesh before replacing it, and
			// gives the filter and collider the same new mesh. An empty build leaves both cleared.
			if (_genmesh != null)
			{
				Destroy(this.GetComponent<MeshFilter>().sharedMesh);
				this.GetComponent<MeshFilter>().mesh   = null;
				this.GetComponent<MeshCollider>().sharedMesh = null;

				if (_genmesh.Vertices() > 0)
				{					
					Mesh mesh = _genmesh.CreateMesh();
					this.GetComponent<MeshFilter>().mesh   = mesh;
					this.GetComponent<MeshRenderer>().material = LibraryAtlas.Singleton.AtlasMaterial;
					this.GetComponent<MeshCollider>().sharedMesh = mesh;
				}
			}

			gameObject.layer = LayerMask.NameToLayer("Node");


			// Dropping the built mesh means a repeat call without BuildPolygons leaves the current
			// mesh in place.
			_genmesh = null;
			

			// pool entities we only need a few 

			for (int e=0; e < _entity_queue.Count; e++)
			{
				Entity ent;

				// Entities are pooled by index, and new GameObjects are made only when the queue
				// outgrows the pool. With 5 pooled and 3 requests, entries 0-2 are reused and
				// entries 3-4 are deactivated below.
				if (e >= entities.Count)
				{
					GameObject newmodel = new GameObject();
					newmodel.layer = LayerMask.NameToLayer("Entity");
					ent = newmodel.AddComponent<Entity>();
					entities.Add(ent);
				} else ent = entities[e];

				// The local block position plus origin_coords gives the entity its world block
				// coordinate.
				ent.Init(this, _entity_queue[e].model, _entity_queue[e].pos + origin_coords);
			}

			for (int e = _entity_queue.Count;  e < entities.Count; e++)
			{
				entities[e].gameObject.SetActive(false);
			}			

			_entity_queue = null;

			state = State.Live;
		}


		//
		// node cannot destroy itself because of domain rules
		//     can only request that others do it
		//

		public void Retire()
		{
			// Frees the mesh, disables the component and drops the block data; destroying the
			// GameObject is left to other code.
			Destroy(GetComponent<MeshFilter>().sharedMesh);
			GetComponent<MeshFilter>().mesh   = null;
			GetComponent<MeshCollider>().sharedMesh = null;

			this.name = string.Format("Retired Node {0}", origin_grid);

			this.enabled = false;

			_block = null;
		}

	}
