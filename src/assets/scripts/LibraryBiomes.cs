/*
 * Builds the biome table from biomes.xml in the data directory and serves it through static
 * accessors on a singleton. Init parses each named biome element, applies optional climate ranges,
 * geography, foliage and tree block lists, densities and a colour override, and stores the results
 * in file order. Foliage and tree names are turned into block ids through
 * LibraryBlocks.IdFromString, so the block library must be initialized before Init runs. Every
 * static accessor reads Singleton, so Init must run before any of them is called.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

using System.Collections.Generic;		//important to have for lists

/*
class Biome

describes a biome type by its name, foliage, trees (by block id) and both color and density of foliage.
*/
public class Biome
{

	public float moisture_max;
	public float moisture_min;
	public float temperature_max;
	public float temperature_min;
	public Biome(string Name)
	{
		this.name = Name;
		geography = Geography.Field;
		probability = 10;
		foliage = new ushort[0];
		foliage_color = Color.white;
		foliage_color_override = false;
		foliage_density = 0.0f;
		// The defaults span -1 to 2 on both axes, so a biome whose file entry gives no limits
		// accepts a wide range of climate values.
		moisture_min=temperature_min=-1.0f;
		moisture_max=temperature_max=2.0f;
		trees = new ushort[0];
		tree_density = 0.0f;
	}
	
	public string name { get; internal set; }
	public Geography geography { get; internal set; }
	public int probability { get; internal set; }
	public ushort[] foliage { get; internal set; }
	public float foliage_density { get; internal set; }
	public Color foliage_color { get; internal set; }
	public bool foliage_color_override { get; internal set; }
	public ushort[] trees { get; internal set; }
	public float tree_density { get; internal set; }
}

/////////////////////////////////////////////////////////////////////////////

/*
class LibraryBiomes: MonoBehaviour

holds information about how biomes are composed, loaded from the biome catalog.
*/
public class LibraryBiomes: MonoBehaviour
{

	/// <summary>
	/// Set by Init. Until then every static accessor dereferences null.
	/// </summary>
	public static LibraryBiomes Singleton;
	
	private Biome[] _library;

	/// <summary>
	/// Space-separated names of the loaded biomes in file order, with a trailing space; cleared at
	/// the start of Init.
	/// </summary>
	public string BiomeNames;
	
	public LibraryBiomes()
	{
	}
	
	public static int BiomeCount() { return Singleton._library.Length; }
	/// <summary>
	/// Index is the biome's position in biomes.xml, counting only elements that have a name
	/// attribute.
	/// </summary>
	public static Biome BiomeGet(int index) { return Singleton._library[index]; }
	/// <summary>
	/// Exact, case-sensitive match. An unknown name is logged and answered with the first biome,
	/// which throws if the file defined none.
	/// </summary>
	public static Biome BiomeGet(string name) {
		for(int i=0; i<Singleton._library.Length; ++i) {
			if(name.CompareTo(Singleton._library[i].name)==0) { return Singleton._library[i]; }
		}
		Console.Message(string.Format("LibraryBiomes: Biome {0} not found.", name));
		return Singleton._library[0];
	}
	
	public void Init()
	{
		Singleton = this;
		
		List<Biome> temp_list = new List<Biome>();
		
		XmlDocument catalog_doc = new XmlDocument();
		// A null resolver stops the XML loader from fetching external resources referenced by the
		// catalog.
		catalog_doc.XmlResolver = null;
		string filename = Project.DataDirectory + "biomes.xml";
		
		BiomeNames = string.Empty;
		Console.Message(string.Format("Initializing biome library..."));
		
		catalog_doc.Load(filename);
		Console.Message(string.Format("LibraryBiomes: Loading Biomes from {0}", filename));
		XmlNodeList nodes = catalog_doc.DocumentElement.SelectNodes("/catalog/biome");
		foreach (XmlNode n in nodes) {
			// Biome elements without a name attribute are skipped entirely.
			if(n.Attributes["name"]==null) { continue; }
			Biome entry = new Biome(n.Attributes["name"].Value);
			if(n.Attributes["TemperatureMin"]!=null) {
				// Invariant culture means the file must use a period as the decimal separator on
				// every locale, for example "0.25".
				entry.temperature_min = float.Parse(n.Attributes["TemperatureMin"].Value, System.Globalization.CultureInfo.InvariantCulture);
			}
			if(n.Attributes["TemperatureMax"]!=null) {
				entry.temperature_max = float.Parse(n.Attributes["TemperatureMax"].Value, System.Globalization.CultureInfo.InvariantCulture);
			}
			if(n.Attributes["MoistureMin"]!=null) {
				entry.moisture_min = float.Parse(n.Attributes["MoistureMin"].Value, System.Globalization.CultureInfo.InvariantCulture);
			}
			if(n.Attributes["MoistureMax"]!=null) {
				entry.moisture_max = float.Parse(n.Attributes["MoistureMax"].Value, System.Globalization.CultureInfo.InvariantCulture);
			}
			
			if(n.SelectSingleNode("Geography")!=null) {
				entry.geography = GeographyFromString(n.SelectSingleNode("Geography").InnerText);
			}

			if(n.SelectSingleNode("Foliage")!=null) {
				// Period is one of the separators, so block names in this list cannot contain one.
				// For example, "Grass, Fern" splits into "Grass" and "Fern"; RemoveEmptyEntries
				// drops the blank token produced between the comma and the space.
				char[] splitChars = new char[] { ' ', ',', '.', ':', '\t' };
				string csv = n.SelectSingleNode("Foliage").InnerText;
				string[] list = csv.Split(splitChars, System.StringSplitOptions.RemoveEmptyEntries);
				List<ushort> blocks = new List<ushort>();
				for(int i=0; i<list.Length; ++i) {
					// An unknown block name maps to id 0, the Void block, rather than failing.
					blocks.Add(LibraryBlocks.IdFromString(list[i]));
				}
				entry.foliage = blocks.ToArray();
			}

			if(n.SelectSingleNode("Trees")!=null) {
				char[] splitChars = new char[] { ' ', ',', '.', ':', '\t' };
				string csv = n.SelectSingleNode("Trees").InnerText;
				string[] list = csv.Split(splitChars, System.StringSplitOptions.RemoveEmptyEntries);
				List<ushort> blocks = new List<ushort>();
				for(int i=0; i<list.Length; ++i) {
					blocks.Add(LibraryBlocks.IdFromString(list[i]));
				}
				entry.trees = blocks.ToArray();
			}
			
			if(n.SelectSingleNode("FoliageDensity")!=null) {
				entry.foliage_density = float.Parse(n.SelectSingleNode("FoliageDensity").InnerText, System.Globalization.CultureInfo.InvariantCulture);
			}

			if(n.SelectSingleNode("TreeDensity")!=null) {
				entry.tree_density = float.Parse(n.SelectSingleNode("TreeDensity").InnerText, System.Globalization.CultureInfo.InvariantCulture);
			}

			// The override flag depends only on the element being present; the return value of
			// TryParseHtmlString is not consulted.
			if(n.SelectSingleNode("FoliageColorOverride")!=null) {
				entry.foliage_color_override = true;

				Color c;
				ColorUtility.TryParseHtmlString(n.SelectSingleNode("FoliageColorOverride").InnerText, out c);
				entry.foliage_color = c;
			}

			temp_list.Add(entry);
			BiomeNames += entry.name + " ";
		}
		
		_library = temp_list.ToArray();
	}
	
	/// <summary>
	/// Tries every value below Geography.Count with an exact, case-sensitive match; unknown text is
	/// logged and treated as Field.
	/// </summary>
	public Geography GeographyFromString(string text)
	{
		for(int geo=0; geo<(int)Geography.Count; ++geo) {
			Geography g = (Geography)geo;
			string geo_text = g.ToString();
			if(text.CompareTo(geo_text)==0) { return g; }
		}
		Console.Message(string.Format("biomes.xml: {0} not a recognized geography type.", text));
		return Geography.Field;
	}
}
