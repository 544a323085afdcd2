/*
 * Defines block types and the per-cell block value. A BlockType records a block's geometry, flags,
 * sounds and one texture per face, and resolves each texture name to an atlas entry and UV through
 * LibraryAtlas. The full constructor resolves textures at once. The name-only constructor leaves
 * textures unset, so the loader fills them in and must call Finish afterwards. Block pairs a
 * ushort id, which indexes the block library, with a byte of flags.
 */
using UnityEngine;
using System.Collections.Generic; //important to have for lists

/*
class BlockType

describes a type of block in the world
*/
public class BlockType
{
	public enum Geometry { Empty, Solid, Foliage, Model };
	public enum Axis { X, Y, Z };
	public enum ColorSource { None, Biome, Self };
	/// <summary>
	/// Faces is not a real face: its value, 3, sizes every per-face array, so Top, Sides and Bottom
	/// are indices 0 to 2.
	/// </summary>
	public enum Face { Top, Sides, Bottom, Faces };
	private AtlasEntry[] atlas_entry;
	/// <summary>
	/// Indexed by Face, like texture and atlas_entry; it holds a face's UV only after that face's
	/// texture has been looked up.
	/// </summary>
	public Vector2[] uv; //position in the texture atlas for all three faces
	
	/// <summary>
	/// Textures stay null and foliage_height stays 0, so the caller must set textures and then call
	/// Finish before the UVs mean anything.
	/// </summary>
	public BlockType(string name_in)
	{
		name = name_in;
		texture = new string[(int)Face.Faces];
		uv = new Vector2[(int)Face.Faces];
		atlas_entry = new AtlasEntry[(int)Face.Faces];
		geometry = Geometry.Solid;
		inventory = false;
		light_source = false;
		container = false;
		supported = false;
	}
	
	public BlockType(string name_in, Geometry g, string tex_sides, string tex_top, string tex_bottom)
	{
		name = name_in;
		texture = new string[(int)Face.Faces];
		uv = new Vector2[(int)Face.Faces];
		texture[(int)Face.Sides] = tex_sides;
		atlas_entry = new AtlasEntry[(int)Face.Faces];
		foliage_height = 0.80f;

		has_top_texture=false;

		geometry = g;
		// An empty top or bottom name falls back to the side texture; has_top_texture is true only
		// when a separate top name was given.
		if(tex_top.Length==0) {
			texture[(int)Face.Top] = tex_sides;
		}
		else {
			has_top_texture=true;
			texture[(int)Face.Top] = tex_top;
		}
		if(tex_bottom.Length==0) {
			texture[(int)Face.Bottom] = tex_sides;
		}
		else {
			texture[(int)Face.Bottom] = tex_bottom;
		}

		// load textures
		for(int i=0; i<texture.Length; ++i) {
			atlas_entry[i] = LibraryAtlas.Lookup(texture[i]);
			uv[i] = atlas_entry[i].Uv();
		}
	}
	
	public string name { get; internal set; }
	public ModelInfo model { get; internal set; }
	public Geometry geometry { get; internal set; }
	public ColorSource color_source { get; internal set; }
	public bool inventory { get; internal set; }
	public bool light_source { get; internal set; }
	public bool container { get; internal set; }
	public bool supported { get; internal set; }
	public float foliage_height { get; internal set; }
	public bool has_top_texture { get; internal set; }
	public AudioClip sound_break { get; internal set; }
	public AudioClip sound_place { get; internal set; }
	public AudioClip sound_step { get; internal set; }
	public string[] texture { get; internal set; }
	public AtlasEntry Atlas(Face face) { return atlas_entry[(int)face]; }
	public Vector2 Uv(Face face) { return uv[(int)face]; }

	public static Geometry GeometryFromString(string text)
	{
		// Compares case-sensitively against each enum name and returns the first match; text that
		// matches nothing yields Solid.
		for(int geo=0; geo<7; ++geo) {
			Geometry g = (Geometry)geo;
			string geo_text = g.ToString();
			if(text.CompareTo(geo_text)==0) { return g; }
		}
		return Geometry.Solid;
	}
	
	public static ColorSource ColorSourceFromString(string text)
	{
		for(int c=0; c<7; ++c) {
			ColorSource g = (ColorSource)c;
			string c_text = g.ToString();
			if(text.CompareTo(c_text)==0) { return g; }
		}
		// Unrecognized text falls back to None.
		return ColorSource.None;
	}
	
	/// <summary>
	/// Copies every setting except name and model, and does not copy atlas entries or UVs, so
	/// Finish must run after the texture names are final to refresh them.
	/// </summary>
	public void Duplicate(BlockType other)
	{
		geometry = other.geometry;
		color_source = other.color_source;
		inventory = other.inventory;
		light_source = other.light_source;
		container = other.container;
		supported = other.supported;
		foliage_height = other.foliage_height;
		has_top_texture = other.has_top_texture;
		sound_break = other.sound_break;
		sound_place = other.sound_place;
		sound_step = other.sound_step;
		for(int i=0; i<(int)Face.Faces; ++i) {
			texture[i] = other.texture[i]==null ? null : string.Copy(other.texture[i]);
		}
	}
	/// <summary>
	/// Faces whose texture is null or empty are skipped, so they keep whatever atlas entry and UV
	/// they already had.
	/// </summary>
	public void Finish()
	{
		// load textures
		for(int i=0; i<texture.Length; ++i) {
			if(texture[i]!=null && texture[i].Length > 0) {
				atlas_entry[i] = LibraryAtlas.Lookup(texture[i]);
				uv[i] = LibraryAtlas.Lookup(texture[i]).Uv();
			}
		}
	}
}

/////////////////////////////////////////////////////////////////////////////

/*
struct Block

holds data about a block in the world: its block id and flags.
*/
public struct Block
{
    [System.Diagnostics.DebuggerBrowsableAttribute( System.Diagnostics.DebuggerBrowsableState.Never)]  //Hide this field!
	private ushort _id;
	private byte _flags;
	
	public ushort id {
		get { return _id;}
		private set { _id=value; }
	}
	public byte flags { get { return _flags; } }
	/// <summary>
	/// The only way to change the id or flags, so both are always written together.
	/// </summary>
	public void Set(ushort id_in, byte flags)
	{
		id = id_in;
		_flags = flags;
	}
}
