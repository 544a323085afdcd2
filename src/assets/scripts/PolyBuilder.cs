/*
 * Generates block-face and foliage geometry into a GenMesh. Init, run from Start, fills two lookup
 * tables of ChunkSize + 1 entries and publishes the instance as Global. The static methods reach
 * those tables through Global, so they need Init to have run first. Each builder records the
 * vertex count, pushes four vertices with a normal, a tangent, a per-vertex UV, the atlas UV and a
 * colour, then pushes one quad whose indices are offset by that count. The two AddQuad overloads
 * share one face layout; the second scales UVs by the atlas entry's density and takes a caller
 * colour.
 */
using UnityEngine;

public class PolyBuilder : MonoBehaviour
{
    /// <summary>
    /// Null until Init runs, and every static method here dereferences it.
    /// </summary>
    public static PolyBuilder Global;

    // Texture rank lerps
    private float[] _quv;

    // Chunk lerps
    private float[] _chunk_lerp;

    public void Init()
    {
        Global = this;

        Console.Message($"Initializing polybuilder library...");

        // One extra entry so index ChunkSize is valid, e.g. 32 gives 33 entries, 0..32; GetUv
        // reads rank + 1, so a rank may go up to ChunkSize - 1.
        _quv = new float[Project.ChunkSize + 1];
        _chunk_lerp = new float[Project.ChunkSize + 1];

        for (int i = 0; i <= Project.ChunkSize; i++)
        {
            // The UV for a rank is the rank value itself, so adjacent faces get consecutive
            // integer coordinates.
            _quv[i] = i;
            // Fraction of the chunk edge; e.g. with ChunkSize 32, index 16 gives 0.5 and index 32
            // gives 1.0.
            _chunk_lerp[i] = ((float)i) / Project.ChunkSize;
        }
    }

    void Start()
    {
        Init();
    }

    /// <summary>
    /// ChunkLerp
    /// </summary>
    /// <param name="index"></param>
    public static float ChunkLerp(int index)
    {
        // Valid indices are 0..ChunkSize; anything else throws from the array access.
        return Global._chunk_lerp[index];
    }

    private Vector2 GetUv(int x, int y)
    {
        return new Vector2(_quv[x], _quv[y]);
    }

    public static void AddQuad(GenMesh gm, Vector3 origin, AxisDirection d, Vector2Int rank, Vector2 atlas_uv)
    {
        // Indices pushed below are relative to this count, which keeps them pointing at this
        // quad's own four vertices.
        int old_vert_count = gm.Vertices();

        // Corners run (x, y), (x+1, y), (x+1, y+1), (x, y+1); e.g. rank (2, 5) gives (2,5), (3,5),
        // (3,6), (2,6).
        Vector2 uv_0 = Global.GetUv(rank.x, rank.y);
        Vector2 uv_1 = Global.GetUv(rank.x + 1, rank.y);
        Vector2 uv_2 = Global.GetUv(rank.x + 1, rank.y + 1);
        Vector2 uv_3 = Global.GetUv(rank.x, rank.y + 1);

        if (d == AxisDirection.up)
        {
            gm.PushVertex(origin + new Vector3(0.0f, 1, 0.0f), Vector3.up, Vector3.right, uv_0, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(1, 1, 0.0f), Vector3.up, Vector3.right, uv_1, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(1, 1, 1f), Vector3.up, Vector3.right, uv_2, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(0.0f, 1, 1f), Vector3.up, Vector3.right, uv_3, atlas_uv, Color.white);

            // The up, left and back faces index in reverse order (3,2,1,0); down, right and
            // forward use 0,1,2,3.
            gm.PushQuad(old_vert_count + 3, old_vert_count + 2, old_vert_count + 1, old_vert_count + 0);
        }
        else if (d == AxisDirection.down)
        {
            // Down, left and forward faces negate u, so rank (2, 5) maps to (-2, 5) and the
            // texture is mirrored horizontally.
            uv_0.x *= -1f;
            uv_1.x *= -1f;
            uv_2.x *= -1f;
            uv_3.x *= -1f;

            gm.PushVertex(origin + new Vector3(0.0f, 0.0f, 0.0f), Vector3.down, Vector3.left, uv_0, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(1, 0.0f, 0.0f), Vector3.down, Vector3.left, uv_1, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(1, 0.0f, 1f), Vector3.down, Vector3.left, uv_2, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(0.0f, 0.0f, 1f), Vector3.down, Vector3.left, uv_3, atlas_uv, Color.white);

            gm.PushQuad(old_vert_count + 0, old_vert_count + 1, old_vert_count + 2, old_vert_count + 3);
        }
        else if (d == AxisDirection.right)
        {
            // Vertices run top-first here and are paired with uv_3 down to uv_0, so the upper edge
            // gets v = y+1 and the lower edge gets v = y.
            gm.PushVertex(origin + new Vector3(1, 1, 0.0f), Vector3.right, Vector3.forward, uv_3, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(1, 1, 1f), Vector3.right, Vector3.forward, uv_2, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(1, 0.0f, 1f), Vector3.right, Vector3.forward, uv_1, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(1, 0.0f, 0.0f), Vector3.right, Vector3.forward, uv_0, atlas_uv, Color.white);

            gm.PushQuad(old_vert_count + 0, old_vert_count + 1, old_vert_count + 2, old_vert_count + 3);
        }
        else if (d == AxisDirection.left)
        {
            uv_0.x *= -1f;
            uv_1.x *= -1f;
            uv_2.x *= -1f;
            uv_3.x *= -1f;

            gm.PushVertex(origin + new Vector3(0.0f, 1, 0.0f), Vector3.left, Vector3.back, uv_3, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(0.0f, 1, 1f), Vector3.left, Vector3.back, uv_2, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(0.0f, 0.0f, 1f), Vector3.left, Vector3.back, uv_1, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(0.0f, 0.0f, 0.0f), Vector3.left, Vector3.back, uv_0, atlas_uv, Color.white);

            gm.PushQuad(old_vert_count + 3, old_vert_count + 2, old_vert_count + 1, old_vert_count + 0);
        }
        else if (d == AxisDirection.back)
        {
            gm.PushVertex(origin + new Vector3(0.0f, 0.0f, 0.0f), Vector3.back, Vector3.right, uv_0, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(1, 0.0f, 0.0f), Vector3.back, Vector3.right, uv_1, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(1, 1, 0.0f), Vector3.back, Vector3.right, uv_2, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(0.0f, 1, 0.0f), Vector3.back, Vector3.right, uv_3, atlas_uv, Color.white);

            gm.PushQuad(old_vert_count + 3, old_vert_count + 2, old_vert_count + 1, old_vert_count + 0);
        }
        else if (d == AxisDirection.forward)
        {
            uv_0.x *= -1f;
            uv_1.x *= -1f;
            uv_2.x *= -1f;
            uv_3.x *= -1f;

            gm.PushVertex(origin + new Vector3(0.0f, 0.0f, 1f), Vector3.forward, Vector3.left, uv_0, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(1, 0.0f, 1f), Vector3.forward, Vector3.left, uv_1, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(1, 1, 1f), Vector3.forward, Vector3.left, uv_2, atlas_uv, Color.white);
            gm.PushVertex(origin + new Vector3(0.0f, 1, 1f), Vector3.forward, Vector3.left, uv_3, atlas_uv, Color.white);

            gm.PushQuad(old_vert_count + 0, old_vert_count + 1, old_vert_count + 2, old_vert_count + 3);
        }
    }

    /// <summary>
    /// Flat quad at height h over the block, with alpha 1 - h; e.g. h 0.3 gives alpha 0.7. The
    /// Color is a struct, so the caller's copy is unchanged.
    /// </summary>
    public static void AddFoliageTop(GenMesh gm, Vector3 origin, float h, float angle, Vector2 atlas_uv, Color c)
    {
        // Fixed 0..1 UVs, unlike AddQuad, which uses rank-based values.
        Vector2 uv_0 = new Vector2(0.0f, 0f);
        Vector2 uv_1 = new Vector2(1f, 0f);
        Vector2 uv_2 = new Vector2(1f, 1f);
        Vector2 uv_3 = new Vector2(0.0f, 1f);

        c.a = 1.0f - h;

        int old_vert_count = gm.Vertices();

        gm.PushVertex(origin + new Vector3(0.0f, h, 0.0f), Vector3.up, Vector3.right, uv_0, atlas_uv, c);
        gm.PushVertex(origin + new Vector3(1f, h, 0.0f), Vector3.up, Vector3.right, uv_1, atlas_uv, c);
        gm.PushVertex(origin + new Vector3(1f, h, 1f), Vector3.up, Vector3.right, uv_2, atlas_uv, c);
        gm.PushVertex(origin + new Vector3(0.0f, h, 1f), Vector3.up, Vector3.right, uv_3, atlas_uv, c);

        // Same reversed index order as the up face in AddQuad.
        gm.PushQuad(old_vert_count + 3, old_vert_count + 2, old_vert_count + 1, old_vert_count + 0);
    }

    // Foliage used as a y axis rotator, horizontal points  only 
    public static void AddFoliage(GenMesh gm, Vector3 origin, float h, float angle, Vector2 atlas_uv, Color c)
    {
        Vector2 uv_0 = new Vector2(0.0f, 0f);
        Vector2 uv_1 = new Vector2(1f, 0f);
        Vector2 uv_2 = new Vector2(1f, 1f);
        Vector2 uv_3 = new Vector2(0.0f, 1f);

        // Converts the angle to a heading on the XZ plane, normalised before use.
        Vector2 angle_v2 = Vector2Extensions.FromAngle(angle);
        Vector3 angle_v3 = new Vector3(angle_v2.x, 0.0f, angle_v2.y).normalized;

        // One corner on the block origin, one corner at the block center (to make an X

        Vector3 r = angle_v3;
        // r, s, t and u are successive TurnedRightY applications starting from the heading; A..D
        // below are these scaled by the same factor.
        Vector3 s = r.TurnedRightY();
        Vector3 t = s.TurnedRightY();
        Vector3 u = t.TurnedRightY();

        Vector3 A = r * 0.707f; // Diagonal
        Vector3 B = s * 0.707f; // Diagonal edge
        Vector3 C = t * 0.707f; // Diagonal (opposite) 
        Vector3 D = u * 0.707f; // Diagonal (opposite) edge

        // Base vertices are opaque, and tip vertices carry alpha 1 - h.
        Color tip_color = new Color(c.r, c.g, c.b, 1.0f - h);
        c.a = 1.0f;

        // Moves the origin to the block's XZ centre, so the offsets A..D spread around the middle
        // of the cell.
        origin += new Vector3(0.5f, 0.0f, 0.5f);

        Vector3 tip = new Vector3(0.0f, h, 0.0f);

        int old_vert_count;

        // NW -> SE
        old_vert_count = gm.Vertices();
        // The first plane spans D to B, rising by h. The next call rebuilds it with B and D
        // swapped and the same index order, which reverses its winding, and it uses normal t
        // instead of r.
        gm.PushVertex(origin + D, r, s, uv_0, atlas_uv, c);
        gm.PushVertex(origin + B, r, s, uv_1, atlas_uv, c);
        gm.PushVertex(origin + B + tip, r, s, uv_2, atlas_uv, tip_color);
        gm.PushVertex(origin + D + tip, r, s, uv_3, atlas_uv, tip_color);
        gm.PushQuad(old_vert_count + 0, old_vert_count + 1, old_vert_count + 2, old_vert_count + 3);

        // NE -> SW (copy the last one, pivoting around the center point on the block
        // (sway the wind 180 degree off for each)
        // NW -> SE
        old_vert_count = gm.Vertices();
        gm.PushVertex(origin + B, t, s, uv_0, atlas_uv, c);
        gm.PushVertex(origin + D, t, s, uv_1, atlas_uv, c);
        gm.PushVertex(origin + D + tip, t, s, uv_2, atlas_uv, tip_color);
        gm.PushVertex(origin + B + tip, t, s, uv_3, atlas_uv, tip_color);
        gm.PushQuad(old_vert_count + 0, old_vert_count + 1, old_vert_count + 2, old_vert_count + 3);

        // NE -> SW (from center to corner)
        old_vert_count = gm.Vertices();
        // The second plane spans A to C. The fourth call repeats it with the endpoints swapped,
        // again reversing winding, with normal u and tangent r.
        gm.PushVertex(origin + A, s, t, uv_0, atlas_uv, c);
        gm.PushVertex(origin + C, s, t, uv_1, atlas_uv, c);
        gm.PushVertex(origin + C + tip, s, t, uv_2, atlas_uv, tip_color);
        gm.PushVertex(origin + A + tip, s, t, uv_3, atlas_uv, tip_color);
        gm.PushQuad(old_vert_count + 0, old_vert_count + 1, old_vert_count + 2, old_vert_count + 3);

        // SW -> NE
        old_vert_count = gm.Vertices();
        gm.PushVertex(origin + C, u, r, uv_0, atlas_uv, c);
        gm.PushVertex(origin + A, u, r, uv_1, atlas_uv, c);
        gm.PushVertex(origin + A + tip, u, r, uv_2, atlas_uv, tip_color);
        gm.PushVertex(origin + C + tip, u, r, uv_3, atlas_uv, tip_color);
        gm.PushQuad(old_vert_count + 0, old_vert_count + 1, old_vert_count + 2, old_vert_count + 3);

    }

    /// <summary>
    /// Same face layout as the first AddQuad, with two differences: the atlas offset comes from
    /// ae.Uv() and the vertex colour from c rather than white.
    /// </summary>
    public static void AddQuad(GenMesh gm, Vector3 origin, AxisDirection d, Vector2Int rank, AtlasEntry ae, Color c)
    {
        int old_vert_count = gm.Vertices();

        // Scales the rank UVs by density; e.g. density 0.5 and rank (2, 5) give (1, 2.5), (1.5,
        // 2.5), (1.5, 3), (1, 3).
        Vector2 uv_0 = Global.GetUv(rank.x, rank.y) * ae.texture_density;
        Vector2 uv_1 = Global.GetUv(rank.x + 1, rank.y) * ae.texture_density;
        Vector2 uv_2 = Global.GetUv(rank.x + 1, rank.y + 1) * ae.texture_density;
        Vector2 uv_3 = Global.GetUv(rank.x, rank.y + 1) * ae.texture_density;

        if (d == AxisDirection.up)
        {
            gm.PushVertex(origin + new Vector3(0.0f, 1, 0.0f), Vector3.up, Vector3.right, uv_0, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(1, 1, 0.0f), Vector3.up, Vector3.right, uv_1, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(1, 1, 1f), Vector3.up, Vector3.right, uv_2, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(0.0f, 1, 1f), Vector3.up, Vector3.right, uv_3, ae.Uv(), c);

            gm.PushQuad(old_vert_count + 3, old_vert_count + 2, old_vert_count + 1, old_vert_count + 0);
        }
        else if (d == AxisDirection.down)
        {
            // Mirroring is applied after density scaling, so (1, 2.5) becomes (-1, 2.5).
            uv_0.x *= -1f;
            uv_1.x *= -1f;
            uv_2.x *= -1f;
            uv_3.x *= -1f;

            gm.PushVertex(origin + new Vector3(0.0f, 0.0f, 0.0f), Vector3.down, Vector3.left, uv_0, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(1, 0.0f, 0.0f), Vector3.down, Vector3.left, uv_1, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(1, 0.0f, 1f), Vector3.down, Vector3.left, uv_2, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(0.0f, 0.0f, 1f), Vector3.down, Vector3.left, uv_3, ae.Uv(), c);

            gm.PushQuad(old_vert_count + 0, old_vert_count + 1, old_vert_count + 2, old_vert_count + 3);
        }
        else if (d == AxisDirection.right)
        {
            // As in the first overload, top vertices take uv_3 and uv_2, so v increases with
            // height.
            gm.PushVertex(origin + new Vector3(1, 1, 0.0f), Vector3.right, Vector3.forward, uv_3, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(1, 1, 1f), Vector3.right, Vector3.forward, uv_2, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(1, 0.0f, 1f), Vector3.right, Vector3.forward, uv_1, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(1, 0.0f, 0.0f), Vector3.right, Vector3.forward, uv_0, ae.Uv(), c);

            gm.PushQuad(old_vert_count + 0, old_vert_count + 1, old_vert_count + 2, old_vert_count + 3);
        }
        else if (d == AxisDirection.left)
        {
            uv_0.x *= -1f;
            uv_1.x *= -1f;
            uv_2.x *= -1f;
            uv_3.x *= -1f;

            gm.PushVertex(origin + new Vector3(0.0f, 1, 0.0f), Vector3.left, Vector3.back, uv_3, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(0.0f, 1, 1f), Vector3.left, Vector3.back, uv_2, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(0.0f, 0.0f, 1f), Vector3.left, Vector3.back, uv_1, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(0.0f, 0.0f, 0.0f), Vector3.left, Vector3.back, uv_0, ae.Uv(), c);

            gm.PushQuad(old_vert_count + 3, old_vert_count + 2, old_vert_count + 1, old_vert_count + 0);
        }
        else if (d == AxisDirection.back)
        {
            gm.PushVertex(origin + new Vector3(0.0f, 0.0f, 0.0f), Vector3.back, Vector3.right, uv_0, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(1, 0.0f, 0.0f), Vector3.back, Vector3.right, uv_1, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(1, 1, 0.0f), Vector3.back, Vector3.right, uv_2, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(0.0f, 1, 0.0f), Vector3.back, Vector3.right, uv_3, ae.Uv(), c);

            gm.PushQuad(old_vert_count + 3, old_vert_count + 2, old_vert_count + 1, old_vert_count + 0);
        }
        else if (d == AxisDirection.forward)
        {
            uv_0.x *= -1f;
            uv_1.x *= -1f;
            uv_2.x *= -1f;
            uv_3.x *= -1f;

            gm.PushVertex(origin + new Vector3(0.0f, 0.0f, 1f), Vector3.forward, Vector3.left, uv_0, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(1, 0.0f, 1f), Vector3.forward, Vector3.left, uv_1, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(1, 1, 1f), Vector3.forward, Vector3.left, uv_2, ae.Uv(), c);
            gm.PushVertex(origin + new Vector3(0.0f, 1, 1f), Vector3.forward, Vector3.left, uv_3, ae.Uv(), c);

            gm.PushQuad(old_vert_count + 0, old_vert_count + 1, old_vert_count + 2, old_vert_count + 3);
        }
    }
}
