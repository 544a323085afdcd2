	/*
	 * Holds one mesh as parallel per-vertex arrays plus triangle indices, and moves that geometry
	 * between four forms. Load and Save read and write a binary stream, and SetGeometry takes raw
	 * arrays and passes them through BlenderToUnity. GetMesh builds a Unity Mesh, and GetGenMesh
	 * copies the data into a GenMesh so it can be merged into world geometry. The per-vertex
	 * arrays all share one length and must be filled by Load or SetGeometry before any other call.
	 * The second UV channel is never saved; it is filled with a single atlas coordinate by
	 * SetTexture, or per call in GetGenMesh.
	 */
	using System.IO;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Events;

	/*
		Stores geometry data for a runtime game model
	*/

	public class Model
	{
		Vector3[]	_vertices;
		Vector3[]   _normals;
		Vector4[]   _tangents;
		Color[]     _colors;
		Vector2[]   _uvs;
		Vector2[]   _uv2s;
		int[]      _triangles;

		public Model()
		{

		}

		public int Vertices()
		{
			return _vertices.Length;
		}

		/// <summary>
		/// The stream layout is an int32 vertex count, then whole blocks of positions, normals,
		/// tangents, colours and uvs (3, 3, 4, 4 and 2 floats per vertex), then an int32 index
		/// count and the indices. Load must read in exactly this order. Two vertices take 4 + 2 ×
		/// 16 × 4 = 132 bytes before the index section.
		/// </summary>
		public void Save(BinaryWriter bw)
		{
			bw.Write(_vertices.Length);
			for (int v=0; v < _vertices.Length; v++)
			{
				bw.Write(_vertices[v].x);
				bw.Write(_vertices[v].y);
				bw.Write(_vertices[v].z);
			}
			for (int v=0; v < _vertices.Length; v++)
			{
				bw.Write(_normals[v].x);
				bw.Write(_normals[v].y);
				bw.Write(_normals[v].z);
			}
			for (int v=0; v < _vertices.Length; v++)
			{
				bw.Write(_tangents[v].x);
				bw.Write(_tangents[v].y);
				bw.Write(_tangents[v].z);
				bw.Write(_tangents[v].w);
			}
			for (int v=0; v < _vertices.Length; v++)
			{
				bw.Write(_colors[v].r);
				bw.Write(_colors[v].g);
				bw.Write(_colors[v].b);
				bw.Write(_colors[v].a);
			}
			for (int v=0; v < _vertices.Length; v++)
			{
				bw.Write(_uvs[v].x);
				bw.Write(_uvs[v].y);
			}

			// This counts indices, three per triangle, not triangles.
			bw.Write(_triangles.Length);
			for (int t=0; t < _triangles.Length; t++)
			{
				bw.Write(_triangles[t]);
			}
		}
			
		/// <summary>
		/// Every vertex gets the same atlas coordinate, so the whole model samples one atlas cell.
		/// The array is sized from _vertices, so geometry must be set first.
		/// </summary>
		public void SetTexture(string name)
		{
			Vector2 uv = LibraryAtlas.Lookup(name).Uv();

			_uv2s = new Vector2[_vertices.Length];
			for (int v=0; v < _vertices.Length; v++)
			{
				_uv2s[v] = uv;
			}
		}

		/// <summary>
		/// The object initializer assigns in the order written, so vertices exist before triangles,
		/// whose indices Unity checks against the vertex count. uv2 is null unless SetTexture has
		/// run.
		/// </summary>
		public Mesh GetMesh()
		{
			Mesh mesh = new Mesh()
			{
				vertices  = _vertices,
				normals   = _normals,
				tangents  = _tangents,
				colors    = _colors,
				uv        = _uvs,
				uv2       = _uv2s,
				triangles = _triangles	
			};
			
			return mesh;
		}

		/// <summary>
		/// Reallocates every per-vertex array to the stored count and reads the blocks back in Save
		/// order; _uv2s is left untouched.
		/// </summary>
		public void Load(BinaryReader br)
		{
			int vert_count = br.ReadInt32();
			_vertices = new Vector3[vert_count];
			_normals = new Vector3[vert_count];
			_tangents = new Vector4[vert_count];
			_colors = new Color[vert_count];
			_uvs = new Vector2[vert_count];

			for (int v=0; v < vert_count; v++)
			{
				_vertices[v] = Vector3.zero;
				_vertices[v].x = br.ReadSingle();
				_vertices[v].y = br.ReadSingle();
				_vertices[v].z = br.ReadSingle();
			}
			for (int v=0; v < vert_count; v++)
			{
				_normals[v] = Vector3.zero;
				_normals[v].x = br.ReadSingle();
				_normals[v].y = br.ReadSingle();
				_normals[v].z = br.ReadSingle();
			}
			for (int v=0; v < vert_count; v++)
			{
				_tangents[v] = Vector4.zero;
				_tangents[v].x = br.ReadSingle();
				_tangents[v].y = br.ReadSingle();
				_tangents[v].z = br.ReadSingle();
				_tangents[v].w = br.ReadSingle();
			}
			for (int v=0; v < vert_count; v++)
			{
				_colors[v] = Color.white;
				_colors[v].r = br.ReadSingle();
				_colors[v].g = br.ReadSingle();
				_colors[v].b = br.ReadSingle();
				_colors[v].a = br.ReadSingle();
			}
			for (int v=0; v < vert_count; v++ )
			{
				_uvs[v] = Vector2.zero;
				_uvs[v].x = br.ReadSingle();
				_uvs[v].y = br.ReadSingle();
			}

			int tri_count = br.ReadInt32();
			_triangles = new int[tri_count];

			for (int t=0 ; t < tri_count; t++)
			{
				_triangles[t] = br.ReadInt32();
			}
		}

		/// <summary>
		/// uvs are used only when they are non-null and exactly as long as positions, otherwise
		/// every uv is zero. colours are used when non-null and non-empty, otherwise every colour
		/// is white. normals and tangents must have at least as many entries as positions.
		/// </summary>
		public void SetGeometry(Vector3[] positions, 
								Vector3[] normals,
								Vector4[] tangents,
								Color[] colors,
								Vector2[] uvs, 
								int[] triangles)
		{
			bool uv_given = false;

			if (uvs != null)
			{
				if (uvs.Length == positions.Length)
				{
					uv_given = true;
				}
			}

			_vertices = new Vector3[positions.Length];
			_normals  = new Vector3[positions.Length];
			_tangents = new Vector4[positions.Length];
			_colors   = new Color[positions.Length];
			_uvs      = new Vector2[positions.Length];

			for (int v=0; v < positions.Length; v++)
			{
				_vertices[v] = positions[v].BlenderToUnity();
				_normals[v]  = normals[v].BlenderToUnity();
				_tangents[v] = tangents[v].BlenderToUnity();
				if (colors != null)
				{
					if (colors.Length > 0)
					{
						_colors[v] = colors[v];
					}
					else  _colors[v] = Color.white;
				}
				else  _colors[v] = Color.white;

				if (!uv_given)
				{
					_uvs[v] = Vector2.zero;
				}
				else  _uvs[v] = uvs[v];
			}

			// The caller's index array is kept by reference, not copied.
			_triangles = triangles;
		}


		//
		//  generate a genmesh that can be merged into the base world
		//

		public GenMesh GetGenMesh(Vector2 atlas_uv)
		{
			// combine geometry

			GenMesh tmp = new GenMesh();

			// AddRange copies the elements into GenMesh's lists, so the merged mesh does not share
			// this model's arrays.
			tmp._vert.AddRange(_vertices);

			tmp._normal.AddRange(_normals);

			tmp._tangent.AddRange(_tangents);

			tmp._color.AddRange(_colors);

			tmp._uv1.AddRange(_uvs);

			tmp._triangle.AddRange(_triangles);

			// set atlas strata

			for (int t=0; t < _vertices.Length; t++)
			{
				// Gives every vertex the same atlas coordinate, as SetTexture does, without
				// changing _uv2s.
				tmp._uv2.Add(atlas_uv);
			}

			return tmp;
		}
	}
