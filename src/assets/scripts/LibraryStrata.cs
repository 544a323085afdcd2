	/*
	 * Loads vertical world layers from strata.xml and stacks them upward from elevation 0. Each
	 * Strata starts from constructor defaults, and Init overrides those defaults with whatever
	 * child elements each catalog entry supplies. Init then divides World.Singleton.top_of_world
	 * among the layers in proportion to their scale and records where the Surface layer begins.
	 * The static lookups all read through Singleton._library, so Init must run after the world
	 * height is known and before LibrarySize, Lookup or StrataFromElevation are called.
	 */
	using System.Xml;
	using System.Collections.Generic;
	using UnityEngine;

    /*
     *		Information about a vertical World Strata
     */

    public class Strata
    {
		/// <summary>
		/// Defaults for any field the XML omits: block "Void", scale 1, span 0 to 1, white colours,
		/// visibility 999 and geo Void; block_id stays 0 and soundscape stays null.
		/// </summary>
		public Strata(string name_in)
		{
			name 			= name_in;
			block 			= "Void";
			scale 			= 1.0f;
			elevation_base 	= 0;
			elevation_top   = 1;
			height 			= 1;
			ambient_color	= Color.white;
			fog_color		= Color.white;
			visibility		= 999.0f;
			geo 			= GeoLogic.Void;
		}

		public string  	name { get; internal set; }

		public string  	block { get; internal set; }

		public ushort  	block_id { get; internal set; }

		public float   	scale { get; internal set; }

		public GeoLogic geo { get; internal set; }

		public string  	soundscape { get; internal set; }

		public int    	elevation_top { get; internal set; }

		public int     	elevation_base { get; internal set; }

		public int    	height { get; internal set; }

		public Color   	ambient_color { get; internal set; }

		public Color   	fog_color { get; internal set; }

		public float   	visibility { get; internal set; }

		public enum GeoLogic : int
		{
			Void,  
			Underworld,  	// mineral deposits on bedrock
			Anastomotic,	// organic caves
			Ramiform,		// mycelonetwork  (caves above and below)
			Spongework,		// hollow fluid filled cave sponges/paper coral networks
			Network,		// veiny
			Surface,        // standalone surface layer (dirt; decido)
			Count
		}

		/// <summary>
		/// Compares the text against the name of each enum value below Count and returns the first
		/// match; matching is case-sensitive. Unknown text, including "Count" itself, falls back to
		/// Void, and null text throws when CompareTo is called on it.
		/// </summary>
		public static GeoLogic GeoLogicFromString(string text)
		{
			for (int i=0; i < (int)GeoLogic.Count; i++)
			{
				GeoLogic logic = (GeoLogic)i;
				string	check = logic.ToString();

				if (text.CompareTo(check) == 0)
					return logic;
			}

			return GeoLogic.Void;
		}
    }

/*
 *		The Strata Library is a linear, non stacking collection of strata defining
 *      vertical composition of the game world.  From the bedrock of the surface each
 *      metre is defined by a strata that determines the capability for base blocks to 
 *      exist there.
 */

public class LibraryStrata : MonoBehaviour
{
	//
	//	Statically Linked Singleton
	//

	static public LibraryStrata Singleton;  

	//
	// Data
	//	
	
	public Strata[]  _library = null;

	/// <summary>
	/// Layer names in load order, each followed by a space, so the string ends with a trailing
	/// space.
	/// </summary>
	public string StrataNames;
	
	/// <summary>
	/// elevation_base of the Surface layer; with several Surface layers the last one wins, and with
	/// none it keeps its previous value.
	/// </summary>
	public int  SurfaceDepth;

	//
	//	Static Interface
	//

	static public int LibrarySize()
	{
		return Singleton._library.Length;
	}

	static public Strata Lookup(int id)
	{
		return Singleton._library[id];
	}

	/// <summary>
	/// Linear scan for the first layer whose inclusive range [elevation_base, elevation_top] holds
	/// the elevation. Each layer's top equals the next layer's base, so a boundary belongs to the
	/// lower layer: with layers 0-64 and 64-192, elevation 64 returns the first. Elevations below 0
	/// or above the last top return the last layer.
	/// </summary>
	static public Strata StrataFromElevation(int elevation)
	{
 		for (int s=0; s < Singleton._library.Length; s++)
		{
			if (elevation < Singleton._library[s].elevation_base)
				continue;
			if (elevation > Singleton._library[s].elevation_top)
				continue;

			return Singleton._library[s];
		}

		return Singleton._library[Singleton._library.Length-1]; // last strata if not assigned
	}

	//
	//  Initialize After World Init (we use top_of_world)
	//

	public void Init()
	{
		LibraryStrata.Singleton = this;

		List<Strata> lib  = new List<Strata>();

		XmlDocument xmlDoc = new XmlDocument();
		string      path   = Project.DataDirectory + "strata.xml";

		Console.Message(string.Format("Initializing strata library..."));
		StrataNames = string.Empty;

		xmlDoc.Load(path);
		Console.Message(string.Format("LibraryStrata: Loading strata into from {0}",path));

		XmlNodeList entries = xmlDoc.DocumentElement.SelectNodes("/catalog/strata");

		foreach (XmlNode entry in entries)
		{
			// An entry without a name attribute is dropped entirely.
			if (entry.Attributes["name"] == null)
				continue;

			Strata newstrata = new Strata(	entry.Attributes["name"].Value );

			if (entry.SelectSingleNode("Block") != null)
			{
				newstrata.block = entry.SelectSingleNode("Block").InnerText;
				// The id is resolved while loading, so LibraryBlocks must already know the block
				// names.
				newstrata.block_id = LibraryBlocks.IdFromString(newstrata.block);
			}

			// The invariant culture makes "0.5" parse the same in every locale; malformed text
			// throws.
			if (entry.SelectSingleNode("Scale") != null)
				newstrata.scale = float.Parse(entry.SelectSingleNode("Scale").InnerText, System.Globalization.CultureInfo.InvariantCulture);

			if (entry.SelectSingleNode("Geologic") != null)
			{
				newstrata.geo = Strata.GeoLogicFromString(entry.SelectSingleNode("Geologic").InnerText);
			}

			if (entry.SelectSingleNode("Soundscape") != null)
			{
				newstrata.soundscape = entry.SelectSingleNode("Soundscape").InnerText;
			}

			if (entry.SelectSingleNode("AmbientColor") != null)
			{
				Color color = Color.white;
				// The return value of TryParseHtmlString is ignored, so its result is assigned
				// whether or not parsing succeeded.
				ColorUtility.TryParseHtmlString(entry.SelectSingleNode("AmbientColor").InnerText, out color);
				newstrata.ambient_color = color;
			}

			if (entry.SelectSingleNode("FogColor") != null)
			{
				Color color = Color.white;
				ColorUtility.TryParseHtmlString(entry.SelectSingleNode("FogColor").InnerText, out color);
				newstrata.fog_color = color;
			}

			if (entry.SelectSingleNode("Visibility") != null)
			{
				newstrata.visibility = float.Parse(entry.SelectSingleNode("Visibility").InnerText, System.Globalization.CultureInfo.InvariantCulture);
			}

			lib.Add(newstrata);
			StrataNames += newstrata.name + " ";
		}

		float scale_sum = 0;
		for (int i=0; i < lib.Count; i++)
		{
			scale_sum += lib[i].scale;
		}

		// Height per unit of scale: with top_of_world 256 and scales 1, 2, 1 the sum is 4, size is
		// 64, and the layers span 0-64, 64-192 and 192-256.
		double size = World.Singleton.top_of_world / scale_sum;
		int current_elevation = 0;

		for (int i=0; i < lib.Count; i++)
		{
			Strata layer = lib[i];
			layer.elevation_base = current_elevation;
			// size is truncated before it is multiplied by scale and truncated again after, so the
			// layers can total less than top_of_world: 100 over three scale-1 layers gives 33
			// each, ending at 99.
			layer.elevation_top  = layer.elevation_base + (int)((int)size * layer.scale);
			layer.height         = layer.elevation_top - layer.elevation_base;

			if (layer.geo == Strata.GeoLogic.Surface)
			{
				SurfaceDepth = layer.elevation_base;
			}

			lib[i] = layer;

			current_elevation += layer.height;
		}
		// The array is replaced only after all layers are placed.
		_library = lib.ToArray();
	}
}
