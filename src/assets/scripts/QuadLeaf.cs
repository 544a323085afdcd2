/*
 * Walks the four quadrants of a square: Current starts at the origin, and each Step moves through
 * a 2×2 grid row by row.
 */
using UnityEngine;

public class QuadLeaf
{
    public Vector2Int _origin;
    public Vector2Int _pos;
    public int _size;

    public QuadLeaf(Vector2Int origin, int size)
    {
        _origin = origin;
        _pos = Vector2Int.zero;
        _size = size;
    }

    /// <summary>
    /// Returns true three times, then false on the fourth call, leaving _pos at (0, 2).
    /// </summary>
    public bool Step()
    {
        _pos.x++;

        if (_pos.x == 2)
        {
            _pos.x = 0;
            _pos.y++;

            if (_pos.y == 2)
            {
                return false;
            }
        }

        return true;
    }

    public Vector2Int Current()
    {
        // offset plus pos times half of size (val 1|2)
        return _origin + (_pos * (_size / 2));
    }
}
