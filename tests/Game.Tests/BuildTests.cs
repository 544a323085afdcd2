/*
 * Checks game code that runs without ticking a world: a ModelInfo written to a file and read back,
 * the winding and vertex counts of PolyBuilder quads and foliage, the stepping order of a
 * QuadLeaf, and sound lookup by name. Each test that needs the scene opens a Game in a using
 * block, so disposing it quits the host and deletes its temporary save folder.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The first commit's code that needs no world: models, polygons, quad leaves and sounds.
public class BuildTests
{
  [Fact]
  public void ModelInfoSavesAndLoadsGeometryAndCollider()
  {
    using Game game = new Game();
    // The model file goes into the game's own temporary save folder, which is removed when the
    // game is disposed.
    string file = Path.Combine(game.SaveDirectory, "box.mdl");
    Mesh mesh = new Mesh
    {
      vertices = new[] { new Vector3(1, 2, 3), new Vector3(4, 5, 6), new Vector3(7, 8, 9) },
      normals = new[] { Vector3.up, Vector3.up, Vector3.up },
      tangents = new Vector4[] { Vector3.right, Vector3.right, Vector3.right },
      triangles = new[] { 0, 1, 2 },
    };
    // The collider has one vertex, and its only triangle points at that vertex three times.
    Mesh collider = new Mesh { vertices = mesh.vertices.Take(1).ToArray(), normals = new[] { Vector3.forward },
      tangents = new Vector4[] { Vector3.right }, triangles = new[] { 0, 0, 0 } };

    ModelInfo model = new ModelInfo("box");
    model.SetGeometry(mesh);
    model.SetCollider(collider);
    model.Save(file);
    ModelInfo loaded = ModelInfo.Load(file);

    Assert.Equal("box", loaded.Name());
    // The round trip swaps y and z: the vertex (1, 2, 3) comes back as (1, 3, 2), an up normal
    // comes back as (0, 0, 1), and the forward collider normal comes back as (0, 1, 0). The
    // triangle order 0, 1, 2 is kept.
    Assert.Equal(new Vector3(1, 3, 2), loaded.mesh.vertices[0]);
    Assert.Equal(new Vector3(0, 0, 1), loaded.mesh.normals[0]);
    Assert.Equal(new[] { 0, 1, 2 }, loaded.mesh.triangles);
    Assert.Single(loaded.collider.vertices);
    Assert.Equal(new Vector3(0, 1, 0), loaded.collider.normals[0]);

    // Without a collider, the collision data is the model's own mesh data.
    ModelInfo plain = new ModelInfo("plain");
    plain.SetGeometry(mesh);
    GenMesh collision = plain.GetCollisionData();
    Assert.NotNull(collision);
    // With no collider set, the collision data is the very same object as the mesh data, not a
    // copy.
    Assert.Same(plain.GetMeshData(), collision);

    // Load rejects a file whose first byte has been changed and returns null instead of throwing.
    byte[] bytes = File.ReadAllBytes(file);
    bytes[0] = 99;
    File.WriteAllBytes(file, bytes);
    Assert.Null(ModelInfo.Load(file));
  }

  [Fact]
  public void PolyBuilderAddsFrontFacingQuadsAndCrossedFoliage()
  {
    using Game game = new Game();
    // No frame has run yet, so Init is called by hand before the atlas lookup.
    Object.FindObjectOfType<PolyBuilder>().Init();
    AtlasEntry tile = LibraryAtlas.Lookup("stone");

    foreach (AxisDirection d in System.Enum.GetValues(typeof(AxisDirection)))
    {
      GenMesh gm = new GenMesh();
      PolyBuilder.AddQuad(gm, Vector3.zero, d, new Vector2Int(0, 0), tile, Color.white);
      Assert.Equal(4, gm.Vertices());
      Assert.Equal(6, gm._triangle.Count);
      // For each of the two triangles, the cross product of its edges must point the same way as
      // its first vertex's normal. If it does not, the winding is reversed and the quad faces away
      // from its normal.
      for (int t = 0; t < 6; t += 3)
      {
        Vector3 a = gm._vert[gm._triangle[t]], b = gm._vert[gm._triangle[t + 1]], c = gm._vert[gm._triangle[t + 2]];
        Assert.True(Vector3.Dot(Vector3.Cross(b - a, c - a), gm._normal[gm._triangle[t]]) > 0, d + " faces away");
      }
    }

    GenMesh foliage = new GenMesh();
    PolyBuilder.AddFoliage(foliage, Vector3.zero, 0.8f, 30f, Vector2.zero, Color.green);
    // 16 vertices and 24 indices make four quads of 4 vertices and 6 indices each. Eight vertices
    // sit at the given height 0.8, which is the top edge of each of the four quads.
    Assert.Equal(16, foliage.Vertices());
    Assert.Equal(24, foliage._triangle.Count);
    Assert.Equal(8, foliage._vert.Count(v => Mathf.Abs(v.y - 0.8f) < 1e-5f));

    GenMesh top = new GenMesh();
    PolyBuilder.AddFoliageTop(top, Vector3.zero, 0.5f, 30f, Vector2.zero, Color.green);
    // With height 0.5, the top's third vertex is the far corner of the unit cell, raised to that
    // height.
    Assert.Equal(new Vector3(1f, 0.5f, 1f), top._vert[2]);
  }

  [Fact]
  public void QuadLeafStepsItsFourQuadrantsInOrderThenStops()
  {
    // A leaf at (10, 20) of size 8 has quadrants of side 4. They are visited x first, then z: (10,
    // 20), (14, 20), (10, 24), (14, 24). Step returns false after the fourth.
    QuadLeaf leaf = new QuadLeaf(new Vector2Int(10, 20), 8);
    Assert.Equal(new Vector2Int(10, 20), leaf.Current());
    Assert.True(leaf.Step());
    Assert.Equal(new Vector2Int(14, 20), leaf.Current());
    Assert.True(leaf.Step());
    Assert.Equal(new Vector2Int(10, 24), leaf.Current());
    Assert.True(leaf.Step());
    Assert.Equal(new Vector2Int(14, 24), leaf.Current());
    Assert.False(leaf.Step());
  }

  [Fact]
  public void LibrarySoundsFindsClipsByNameAndSkipsUnnamedEntries()
  {
    using Game game = new Game();
    AudioClip clip = new AudioClip { name = "drip" };
    GameObject go = new GameObject("Sounds");
    // The object stays inactive while the component is added and its Sounds are filled, so the
    // entries are in place when it becomes active.
    go.SetActive(false);
    LibrarySounds sounds = go.AddComponent<LibrarySounds>();
    // Two entries share the empty name. The lookup has to pass over them and not fail on the
    // duplicate.
    sounds.Sounds = new[]
    {
      new SoundEntry { name = "", clip = new AudioClip() },
      new SoundEntry { name = "", clip = new AudioClip() },
      new SoundEntry { name = "drip", clip = clip },
    };
    go.SetActive(true);
    Assert.Same(clip, sounds.LookupSound("drip"));
    // A name with no entry gives null.
    Assert.Null(sounds.LookupSound("splash"));
  }
}
