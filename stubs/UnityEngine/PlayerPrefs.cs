// Stand-in of Unity's PlayerPrefs and JsonUtility. PlayerPrefs live in memory and Save writes them
// to one JSON file: UNITY_PLAYERPREFS_PATH where it is set, else in the user's local data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> values;

        private static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_PATH");

                if (!string.IsNullOrWhiteSpace(path))
                    return path;

                string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                return Path.Combine(folder, "UnityStandIn", "PlayerPrefs.json");
            }
        }

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values != null)
                    return values;

                values = new Dictionary<string, JsonElement>();

                if (File.Exists(FilePath))
                    values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) ?? values;

                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out JsonElement value) && value.ValueKind == JsonValueKind.Number ? value.GetInt32() : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
        }

        /// <summary>
        /// Only this call writes the file, so keys set without it are lost when the process ends.
        /// Unity also writes PlayerPrefs when the application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        /// <summary>
        /// Forgets every key, in memory and in the file.
        /// </summary>
        public static void DeleteAll()
        {
            values = new Dictionary<string, JsonElement>();

            if (File.Exists(FilePath))
                File.Delete(FilePath);
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// With IncludeFields, System.Text.Json reads and writes public fields and public
        /// properties. Unity's JsonUtility takes public fields and [SerializeField] private fields
        /// but no properties.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj)
        {
            return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), Options);
        }

        /// <summary>
        /// Text that does not parse as a T throws ArgumentException, as Unity's does.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(json, Options);
            }
            catch (JsonException exception)
            {
                throw new ArgumentException("JSON parse error: " + exception.Message, exception);
            }
        }
    }
}
