/*
 * Saves and loads custom levels as JSON in PlayerPrefs under two keys: the main edited level and
 * the level selected for play. Saving the main level also selects it, and reading the selection
 * falls back to the main level and then to a generated default. FromJson turns any stored or
 * received text into a level with every list and position filled, so builders can iterate without
 * null checks.
 */
using System.Collections.Generic;
using UnityEngine;

public static class CustomLevelStorage
{
    private const string SavedLevelKey = "CustomLevel_Main";
    private const string SelectedLevelKey = "CustomLevel_Selected";

    public static void SaveMainLevel(CustomLevelData data)
    {
        if (data == null)
        {
            Debug.LogWarning("Próba zapisania pustego CustomLevelData.");
            return;
        }

        string json = JsonUtility.ToJson(data);

        PlayerPrefs.SetString(SavedLevelKey, json);
        // Writing both keys makes a freshly saved level the one that will be played.
        PlayerPrefs.SetString(SelectedLevelKey, json);
        PlayerPrefs.Save();
    }

    public static CustomLevelData LoadMainLevel()
    {
        string json = PlayerPrefs.GetString(SavedLevelKey, "");

        if (string.IsNullOrWhiteSpace(json))
        {
            return CreateDefaultLevel();
        }

        return FromJson(json);
    }

    public static void SetSelectedLevel(CustomLevelData data)
    {
        if (data == null)
        {
            return;
        }

        string json = JsonUtility.ToJson(data);

        // Only the selection changes; the main saved level is left as is.
        PlayerPrefs.SetString(SelectedLevelKey, json);
        PlayerPrefs.Save();
    }

    public static string GetSelectedLevelJson()
    {
        string selectedJson = PlayerPrefs.GetString(SelectedLevelKey, "");

        if (!string.IsNullOrWhiteSpace(selectedJson))
        {
            return selectedJson;
        }

        // With no selection stored, the main level is serialized on the spot, or the default level
        // when none is saved; nothing is written back.
        CustomLevelData mainLevel = LoadMainLevel();
        return JsonUtility.ToJson(mainLevel);
    }

    public static CustomLevelData LoadSelectedLevel()
    {
        string json = GetSelectedLevelJson();
        return FromJson(json);
    }

    public static CustomLevelData FromJson(string json)
    {
        // Empty text, unparsable text and input that yields null all end in the default level
        // rather than null.
        if (string.IsNullOrWhiteSpace(json))
        {
            return CreateDefaultLevel();
        }

        CustomLevelData data;

        try
        {
            data = JsonUtility.FromJson<CustomLevelData>(json);
        }
        catch (System.ArgumentException)
        {
            // JsonUtility throws on text that is not JSON.
            return CreateDefaultLevel();
        }

        if (data == null)
        {
            return CreateDefaultLevel();
        }

        // Any list or point missing from the parsed object is replaced with an empty list or with
        // the same default a new CustomLevelData gets, such as the finish at (8, 1).
        if (data.blockCells == null)
        {
            data.blockCells = new List<CustomVector3Int>();
        }

        if (data.spikeCells == null)
        {
            data.spikeCells = new List<CustomVector3Int>();
        }

        if (data.coinPositions == null)
        {
            data.coinPositions = new List<CustomVector2>();
        }

        if (data.enemyPositions == null)
        {
            data.enemyPositions = new List<CustomVector2>();
        }

        if (data.cannonPositions == null)
        {
            data.cannonPositions = new List<CustomVector2>();
        }

        if (data.checkpointPositions == null)
        {
            data.checkpointPositions = new List<CustomVector2>();
        }

        if (data.spawnPosition == null)
        {
            data.spawnPosition = new CustomVector2(Vector2.zero);
        }

        if (data.finishPosition == null)
        {
            data.finishPosition = new CustomVector2(new Vector2(8f, 1f));
        }

        return data;
    }

    public static CustomLevelData CreateDefaultLevel()
    {
        // The default level is a floor of 14 block cells from x = -3 to 10 at y = 0, a spawn at
        // (0, 2), a finish at (8, 2) and two coins at (2, 2) and (3, 2).
        CustomLevelData data = new CustomLevelData();

        data.levelName = "Nowy poziom";

        data.hasSpawn = true;
        data.spawnPosition = new CustomVector2(new Vector2(0f, 2f));

        data.hasFinish = true;
        data.finishPosition = new CustomVector2(new Vector2(8f, 2f));

        for (int x = -3; x <= 10; x++)
        {
            data.blockCells.Add(new CustomVector3Int(new Vector3Int(x, 0, 0)));
        }

        data.coinPositions.Add(new CustomVector2(new Vector2(2f, 2f)));
        data.coinPositions.Add(new CustomVector2(new Vector2(3f, 2f)));

        return data;
    }
}
