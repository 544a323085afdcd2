using System.Collections.Generic;
using UnityEngine;

// A tile of the texture atlas.
public class AtlasEntry
{
  public Vector2 uv;
  public float texture_density = 1.0f;

  public Vector2 Uv()
  {
    return uv;
  }
}

// The texture atlas: each texture name gets its own tile the first time it is looked up.
public class LibraryAtlas : MonoBehaviour
{
  public static LibraryAtlas Singleton;

  public Material AtlasMaterial;

  // Tiles per row of the atlas.
  public int AtlasTiles = 16;

  private Dictionary<string, AtlasEntry> _entries = new Dictionary<string, AtlasEntry>();

  void Awake()
  {
    Singleton = this;
  }

  public static AtlasEntry Lookup(string name)
  {
    Dictionary<string, AtlasEntry> entries = Singleton._entries;
    lock (entries)
    {
      AtlasEntry entry;
      if (!entries.TryGetValue(name, out entry))
      {
        int tile = entries.Count;
        int tiles = Singleton.AtlasTiles;
        entry = new AtlasEntry();
        entry.uv = new Vector2(tile % tiles, tile / tiles) / tiles;
        entries.Add(name, entry);
      }
      return entry;
    }
  }
}
