/*
 * Builds the block type table from blocks.xml and serves it by id or by name through a static
 * singleton. Id 0 is always the Void block. Catalog blocks follow in file order, and Water is
 * appended last, so a block's id is its position in that sequence. Each catalog entry can copy an
 * earlier block through Inherit and then override individual settings. Init must run before any
 * static method and before the biome library, which resolves block names through IdFromString.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;

using System.Collections.Generic;		//important to have for lists

/*
class LibraryBlocks: MonoBehaviour

holds information about each type of block in the world, as a List sorted with 0 being empty space, and the rest sorted arbitrarily.
*/
public class LibraryBlocks: MonoBehaviour
{
	public static LibraryBlocks Singleton;
	
	private BlockType[] _library;
	/// <summary>
	/// Maps each block name to its ushort id; built only after every block has been added.
	/// </summary>
	private Hashtable _table;

	public string BlockNames;
	
	public LibraryBlocks()
	{
	}
	/// <summary>
	/// Unknown names return 0, so they resolve to the Void block instead of failing.
	/// </summary>
	public static ushort IdFromString(string name) { 
		if(Singleton._table.Contains(name)) {
			return (ushort)Singleton._table[name];
		}
		return 0;
	}
	public static int LibrarySize() { return Singleton._library.Length; }
	/// <summary>
	/// No bounds check: an id at or beyond LibrarySize throws.
	/// </summary>
	public static BlockType Lookup(int id) { return Singleton._library[id]; }
	/// <summary>
	/// Linear, case-sensitive search that falls back to the Void block when the name is not found.
	/// </summary>
	public static BlockType Lookup(string name) {
		for(int i=0; i<Singleton._library.Length; ++i) {
			if(name.CompareTo(Singleton._library[i].name)==0) { return Singleton._library[i]; }
		}
		return Singleton._library[0];
	}
	
	public void Init()
	{
		Singleton = this;
		
		List<BlockType> temp_list = new List<BlockType>();
		
		XmlDocument catalog_doc = new XmlDocument();
		catalog_doc.XmlResolver = null;
		string filename = Project.DataDirectory + "blocks.xml";
		
		Console.Message(string.Format("Initializing block library..."));
		
		// add the VOID block
		temp_list.Add( new BlockType("Void", BlockType.Geometry.Empty, string.Empty, string.Empty, string.Empty) );
		
		catalog_doc.Load(filename);
		Console.Message(string.Format("LibraryBlocks: Loading Blocks from {0}", filename));
		XmlNodeList nodes = catalog_doc.DocumentElement.SelectNodes("/catalog/block");
		foreach (XmlNode n in nodes) {
			if(n.Attributes["name"]==null) { continue; }
			BlockType entry = new BlockType(n.Attributes["name"].Value);

			// Runs before every other element, so anything the entry sets explicitly overrides the
			// inherited value. The parent is found through Lookup on _library, which only contains
			// blocks added in earlier iterations, so a parent must appear earlier in the file.
			if(n.SelectSingleNode("Inherit")!=null) {
				entry.Duplicate(Lookup(n.SelectSingleNode("Inherit").InnerText));
			}
			
			if(n.SelectSingleNode("Geometry")!=null) {
				entry.geometry = BlockType.GeometryFromString(n.SelectSingleNode("Geometry").InnerText);
			}

			// The model is only read for Model geometry, and the check comes after Geometry, so a
			// Model geometry inherited from a parent also counts.
			if(entry.geometry==BlockType.Geometry.Model) {
				if(n.SelectSingleNode("Model")!=null) {
					string name = n.SelectSingleNode("Model").InnerText;
					entry.model = LibraryModels.Lookup(name);
				}
			}

			// Texture sets all three faces first, and the per-face elements below override single
			// faces. For example, Texture "stone" with TextureTop "grass" gives a grass top and
			// stone sides and bottom.
			if(n.SelectSingleNode("Texture")!=null) {
				entry.has_top_texture = true;
				for(int i=0; i<(int)BlockType.Face.Faces; ++i) {
					entry.texture[i] = n.SelectSingleNode("Texture").InnerText;
				}
			}

			if(n.SelectSingleNode("TextureTop")!=null) {
				entry.has_top_texture = true;
				entry.texture[(int)BlockType.Face.Top] = n.SelectSingleNode("TextureTop").InnerText;
			}

			if(n.SelectSingleNode("TextureBottom")!=null) {
				entry.texture[(int)BlockType.Face.Bottom] = n.SelectSingleNode("TextureBottom").InnerText;
			}
			
			if(n.SelectSingleNode("TextureSides")!=null) {
				entry.texture[(int)BlockType.Face.Sides] = n.SelectSingleNode("TextureSides").InnerText;
			}
			
			if(n.SelectSingleNode("ColorSource")!=null) {
				entry.color_source = BlockType.ColorSourceFromString(n.SelectSingleNode("ColorSource").InnerText);
			}

			if(n.SelectSingleNode("FoliageHeight")!=null) {
				entry.foliage_height = float.Parse(n.SelectSingleNode("FoliageHeight").InnerText, System.Globalization.CultureInfo.InvariantCulture);
			}
			
			if(n.SelectSingleNode("SoundBreak")!=null) {
				string path = "Sounds/" + n.SelectSingleNode("SoundBreak").InnerText;
				entry.sound_break = Resources.Load<AudioClip>(path);
			}
			
			if(n.SelectSingleNode("SoundPlace")!=null) {
				string path = "Sounds/" + n.SelectSingleNode("SoundPlace").InnerText;
				entry.sound_place = Resources.Load<AudioClip>(path);
			}
			
			if(n.SelectSingleNode("SoundStep")!=null) {
				string path = "Sounds/" + n.SelectSingleNode("SoundStep").InnerText;
				entry.sound_step = Resources.Load<AudioClip>(path);
			}
			
			// Tokens are compared case-insensitively, and empty tokens from adjacent separators
			// simply match nothing. Flags can only be switched on, so a flag inherited as true
			// cannot be cleared here.
			if(n.SelectSingleNode("Flags")!=null) {
				char[] splitChars = new char[] { ' ', ',', '.', ':', '\t' };
				string csv = n.SelectSingleNode("Flags").InnerText;
				string[] list = csv.Split(splitChars);
				for(int i=0; i<list.Length; ++i) {
					if(list[i].Equals("supported", System.StringComparison.OrdinalIgnoreCase)) {
						entry.supported = true;
					}
					if(list[i].Equals("container", System.StringComparison.OrdinalIgnoreCase)) {
						entry.container = true;
					}
					if(list[i].Equals("light", System.StringComparison.OrdinalIgnoreCase)) {
						entry.light_source = true;
					}
					if(list[i].Equals("inventory", System.StringComparison.OrdinalIgnoreCase)) {
						entry.inventory = true;
					}
				}
			}
				
			BlockNames += entry.name + " ";
			// Must follow every texture assignment so atlas entries and UVs match the final
			// texture names.
			entry.Finish();
			temp_list.Add(entry);
		
			// Rebuilt after each entry so that Inherit in later entries can find this block by
			// name.
			_library = temp_list.ToArray();
		};
		
		// Uses the full constructor, so its atlas lookups happen immediately rather than through
		// Finish.
		temp_list.Add( new BlockType("Water", BlockType.Geometry.Solid, "water", "water", "water") );
		
		_library = temp_list.ToArray();
		
		_table = new Hashtable();
		for(int i=0; i<_library.Length; ++i) {
			// Hashtable.Add throws on a repeated key, so every block name, including Void and
			// Water, must be unique.
			_table.Add(_library[i].name, (ushort)i);
		}
	}
}
