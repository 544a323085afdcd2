/*
 * Global constants shared program-wide: file format versions, chunk dimensions, day length, month
 * length and the data directory path.
 */
using UnityEngine;

public class Project
{
    public static int ModelFileVersion = 1;
    public static int ChunkFileVersion = 4;

    public static int ChunkSize = 32;
    public static int ChunkEdge => ChunkSize - 1;
    public static int ChunkHeight = 8;

    public static float SecondsPerDay = 24.0f * 64.0f;
    public static float DaysInMonth = 12.0f;

    // Data directory
    public static string DataDirectory = "assets/Resources/data/";
}
