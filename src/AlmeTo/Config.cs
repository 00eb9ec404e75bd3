/*
 * Loads key=value settings from a text file in the application's data directory into one lazily
 * created object and serves them as strings, booleans or integers. Instance, DebugInstance and the
 * static String, Bool and Int helpers all reach that same object, so the first access anywhere
 * triggers the file read. A key that is requested but absent is stored with the caller's default,
 * added to a text list of missing entries and announced through OnNonExistantKeyFound.
 * WriteConfigToFile can later write the merged set back to the same file, sorted by key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RGLogging;
using UnityEngine;
using RGEditor;

namespace AlmeTo
{
    public class Config : IConfig, IDebugConfig
    {
        public event Action<string> OnNonExistantKeyFound;

        /// <summary>
        /// Holds the parsed settings under trimmed names, and also the defaults stored for keys
        /// that were requested but absent.
        /// </summary>
        Dictionary<string, string> values = new Dictionary<string, string>();
        string filePath;
        /// <summary>
        /// Set by the first missing key and never reset; while it is false, WriteConfigToFile
        /// writes nothing.
        /// </summary>
        bool foundNonExistantKeys;
        /// <summary>
        /// Holds a normalised copy of the parsed lines, one trimmed key=value per line, for
        /// DebugGetConfigValues; it stays null if no file was read.
        /// </summary>
        string loadedConfig;
        /// <summary>
        /// Collects a key=default line for each missing key, in the order first requested; it is
        /// null until the first miss.
        /// </summary>
        string missingConfig;

        /// <summary>
        /// Both static getters share this one field, so whichever runs first creates the object and
        /// reads the file once.
        /// </summary>
        private static Config instance;

        public static IConfig Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Config();
                }

                return instance;
            }
        }

        public static IDebugConfig DebugInstance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Config();
                }

                return instance;
            }
        }

        public static string String(string key)
        {
            return Instance.GetString(key);
        }

        public static string String(string key, string defaultReturnValue)
        {
            return Instance.GetString(key, defaultReturnValue);
        }

        public static bool Bool(string key)
        {
            return Instance.GetBool(key);
        }

        public static bool Bool(string key, bool defaultVal)
        {
            return Instance.GetBool(key, defaultVal);
        }

        public static int Int(string key)
        {
            return Instance.GetInt(key);
        }

        public static int Int(string key, int defaultVal)
        {
            return Instance.GetInt(key, defaultVal);
        }

        public string GetString(string key)
        {
            return GetString(key, "");
        }

        /// <summary>
        /// The first miss stores the default, so a later call with a different default gets the
        /// first one back: GetString("x", "a") followed by GetString("x", "b") returns "a" both
        /// times.
        /// </summary>
        public string GetString(string key, string defaultReturnValue)
        {
            if (values.ContainsKey(key))
            {
                return values[key];
            }
            OnRequestedNonExistantKey(key, defaultReturnValue);
            return defaultReturnValue;
        }

        public bool GetBool(string key)
        {
            return GetBool(key, false);
        }

        /// <summary>
        /// A present but unparsable value such as "yes" returns defaultVal and is not recorded as
        /// missing.
        /// </summary>
        public bool GetBool(string key, bool defaultVal)
        {
            if (values.ContainsKey(key))
            {
                if (bool.TryParse(values[key], out bool val))
                {
                    return val;
                }

                return defaultVal;
            }

            OnRequestedNonExistantKey(key, defaultVal ? "true" : "false");
            return defaultVal;
        }

        public int GetInt(string key)
        {
            // Missing or non-numeric values give -1.
            return GetInt(key, -1);
        }

        /// <summary>
        /// Works the same way as GetBool: a stored "12a" returns defaultVal without being recorded,
        /// while a missing key is recorded with defaultVal in decimal text.
        /// </summary>
        public int GetInt(string key, int defaultVal)
        {
            if (values.ContainsKey(key))
            {
                if (int.TryParse(values[key], out int val))
                {
                    return val;
                }

                return defaultVal;
            }

            OnRequestedNonExistantKey(key, defaultVal.ToString());
            return defaultVal;
        }

        void OnRequestedNonExistantKey(string key, string defaultVal)
        {
            foundNonExistantKeys = true;
            if (missingConfig == null)
            {
                missingConfig = "";
            }

            missingConfig += key + "=" + defaultVal + "\n";
            // Callers reach this only after ContainsKey returned false, so Add never meets an
            // existing key.
            values.Add(key, defaultVal);
            OnNonExistantKeyFound?.Invoke(key);
        }

        // The file is read when the single instance is created, i.e. at the first key asked for.
        private Config()
        {
            ReadConfig();
        }

        /// <summary>
        /// Clearing first is required, so that keys no longer in the file do not remain.
        /// </summary>
        public void ReloadFromFile()
        {
            values.Clear();
            ReadConfig();
        }

        void ReadConfig()
        {
            var path = GetConfigFilePath();
            // When there is no file, nothing is parsed and values stays as it was, which is empty
            // after a reload.
            if (File.Exists(path))
            {
                string[] textLines = File.ReadAllLines(path);
                BuildConfig(textLines);
            }
        }

        void BuildConfig(string[] textLines) 
        {
            loadedConfig = "";
            for (int i = 0; i < textLines.Length; i++)
            {
               
                // Lines without '=' are skipped; Split stops at the first '=', so "a=b=c"
                // stores "b=c".
                if (textLines[i].Contains("="))
                {
                    string[] bits = textLines[i].Split(new[] { '=' }, 2);
                    // A key repeated in the file keeps its last value.
                    values[bits[0].Trim()] = bits[1].Trim();
                    // For example, the line " speed = 5 " stores values["speed"] = "5" and appends
                    // "speed=5" to loadedConfig.
                    loadedConfig += bits[0].Trim() + "=" + bits[1].Trim() + "\n"; 
                }
            }
        }

        public string GetConfigFilePath()
        {
            // Resolves to <dataPath>/__config.txt, which is the file that ReadConfig reads and
            // that WriteConfigToFile overwrites.
            return GetApplicationFilePath("__config.txt");
        }

        /// <summary>
        /// returns a path for the given file inside the user's desktop folder.
        /// use for saving files; text, media, binary data, etc.
        /// </summary>
        /// <returns>file path</returns>
        public string GetWriteConfigOutputPath(string fileName)
        {
            var personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            return $"{personalFolder}/{fileName}";
        }

        /// <summary>
        /// returns a path for the given file inside the application's data directory.
        /// </summary>
        /// <param name="fileName">file path</param>
        /// <returns></returns>
        public string GetApplicationFilePath(string fileName)
        {
            var baseFilePath = Application.dataPath; // this is the base path where the application "*_Data" directory resides. it is read only at runtime.
            // A null or empty name returns the data directory path on its own.
            if (!string.IsNullOrEmpty(fileName))
            {
                baseFilePath = $"{baseFilePath}/{fileName}";
            }

            return baseFilePath;
        }

        public string DebugGetConfigValues()
        {
            return loadedConfig;
        }

        public string DebugGetMissingValues()
        {
            return missingConfig;
        }

        public static void WriteConfigToFile()
        {
            // Uses the existing instance, and returns early unless at least one key was missing.
            if (!instance.foundNonExistantKeys)
            {
                return;
            }

            string configText = "";
            // Writes every entry, both file values and stored defaults, so the rewritten file
            // lists the missing keys with their defaults for the next read.
            foreach (var kvp in instance.values.OrderBy(kvp => kvp.Key))
            {
                configText += kvp.Key + "=" + kvp.Value + "\n";
            }

            File.WriteAllText(instance.GetConfigFilePath(), configText);
        }
    }
}
