/*
 * Serializable data model for a user-built level that is written to and read from JSON. Small
 * classes with public fields mirror Unity vector types, and CustomLevelData lists tile cells and
 * object positions plus optional spawn and finish points.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CustomVector2
{
    public float x;
    public float y;

    public CustomVector2()
    {
    }

    public CustomVector2(Vector2 value)
    {
        x = value.x;
        y = value.y;
    }

    /// <summary>
    /// Keeps only x and y; the z of a world position is dropped.
    /// </summary>
    public CustomVector2(Vector3 value)
    {
        x = value.x;
        y = value.y;
    }

    public Vector2 ToVector2()
    {
        return new Vector2(x, y);
    }

    public Vector3 ToVector3()
    {
        // Rebuilds the position on the z = 0 plane.
        return new Vector3(x, y, 0f);
    }
}

[Serializable]
public class CustomVector3Int
{
    public int x;
    public int y;
    public int z;

    public CustomVector3Int()
    {
    }

    public CustomVector3Int(Vector3Int value)
    {
        x = value.x;
        y = value.y;
        z = value.z;
    }

    public Vector3Int ToVector3Int()
    {
        return new Vector3Int(x, y, z);
    }
}

[Serializable]
public class CustomLevelData
{
    public string levelName = "Mój poziom";

    /// <summary>
    /// These flags decide whether spawnPosition and finishPosition are used at all: when they are
    /// false, the builder places the spawn at the origin and skips the finish.
    /// </summary>
    public bool hasSpawn;
    public bool hasFinish;

    /// <summary>
    /// Lists start empty, so a new level can be filled with Add straight away.
    /// </summary>
    public List<CustomVector3Int> blockCells = new List<CustomVector3Int>();
    public List<CustomVector3Int> spikeCells = new List<CustomVector3Int>();

    public List<CustomVector2> coinPositions = new List<CustomVector2>();
    public List<CustomVector2> enemyPositions = new List<CustomVector2>();
    public List<CustomVector2> cannonPositions = new List<CustomVector2>();
    public List<CustomVector2> checkpointPositions = new List<CustomVector2>();

    public CustomVector2 spawnPosition = new CustomVector2(Vector2.zero);
    public CustomVector2 finishPosition = new CustomVector2(new Vector2(8f, 1f));
}
