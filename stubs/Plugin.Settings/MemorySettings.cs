// Stand-in for the Plugin.Settings package (not served by any registry here): only the members the app uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    /// <summary>
    /// Settings kept in memory for the life of the process, and, once the device names the app's preferences folder
    /// (<see cref="KeepIn"/>), in a file there per settings file too, as the platform keeps them in its preferences store.
    /// Values are stored as invariant text, as the platform's store does, so a value reads back in any of the types.
    /// </summary>
    public class MemorySettings : ISettings
    {
        readonly object locker = new object();
        readonly Dictionary<string, Dictionary<string, string>> files = new Dictionary<string, Dictionary<string, string>>();
        string folder;

        /// <summary>The device's part: the settings saved in this folder are read back, and each change is saved there.</summary>
        public void KeepIn(string preferencesFolder)
        {
            lock (locker)
            {
                folder = preferencesFolder;
                files.Clear();
                foreach (var path in System.IO.Directory.GetFiles(folder, "*.prefs"))
                {
                    var values = File(Uri.UnescapeDataString(System.IO.Path.GetFileNameWithoutExtension(path).Substring(1)));
                    foreach (var line in System.IO.File.ReadAllLines(path))
                    {
                        var tab = line.IndexOf('\t');
                        if (tab > 0)
                        {
                            values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                        }
                    }
                }
            }
        }

        /// <summary>Writes one settings file to the preferences folder, when there is one ("_" and the file's name, the default file "_.prefs").</summary>
        void Save(string fileName)
        {
            if (folder == null)
            {
                return;
            }
            var lines = new List<string>();
            foreach (var pair in File(fileName))
            {
                lines.Add(Uri.EscapeDataString(pair.Key) + "\t" + Uri.EscapeDataString(pair.Value));
            }
            System.IO.File.WriteAllLines(System.IO.Path.Combine(folder, "_" + Uri.EscapeDataString(fileName ?? string.Empty) + ".prefs"), lines);
        }

        Dictionary<string, string> File(string fileName)
        {
            var name = fileName ?? string.Empty;
            if (!files.TryGetValue(name, out var values))
            {
                values = new Dictionary<string, string>();
                files[name] = values;
            }
            return values;
        }

        bool TryGet(string key, string fileName, out string value)
        {
            lock (locker)
            {
                return File(fileName).TryGetValue(key, out value);
            }
        }

        bool Set(string key, string value, string fileName)
        {
            lock (locker)
            {
                var values = File(fileName);
                values.TryGetValue(key, out var old);
                values[key] = value;
                Save(fileName);
                return old != value;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            return TryGet(key, fileName, out var value) ? value : defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null)
        {
            return TryGet(key, fileName, out var value) && bool.TryParse(value, out var result) ? result : defaultValue;
        }

        public int GetValueOrDefault(string key, int defaultValue, string fileName = null)
        {
            return TryGet(key, fileName, out var value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
        }

        public long GetValueOrDefault(string key, long defaultValue, string fileName = null)
        {
            return TryGet(key, fileName, out var value) && long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
        }

        public double GetValueOrDefault(string key, double defaultValue, string fileName = null)
        {
            return TryGet(key, fileName, out var value) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            if (value == null)
            {
                Remove(key, fileName);
                return true;
            }
            return Set(key, value, fileName);
        }

        public bool AddOrUpdateValue(string key, bool value, string fileName = null)
        {
            return Set(key, value.ToString(), fileName);
        }

        public bool AddOrUpdateValue(string key, int value, string fileName = null)
        {
            return Set(key, value.ToString(CultureInfo.InvariantCulture), fileName);
        }

        public bool AddOrUpdateValue(string key, long value, string fileName = null)
        {
            return Set(key, value.ToString(CultureInfo.InvariantCulture), fileName);
        }

        public bool AddOrUpdateValue(string key, double value, string fileName = null)
        {
            return Set(key, value.ToString("R", CultureInfo.InvariantCulture), fileName);
        }

        public void Remove(string key, string fileName = null)
        {
            lock (locker)
            {
                File(fileName).Remove(key);
                Save(fileName);
            }
        }

        public void Clear(string fileName = null)
        {
            lock (locker)
            {
                File(fileName).Clear();
                Save(fileName);
            }
        }

        public bool Contains(string key, string fileName = null)
        {
            lock (locker)
            {
                return File(fileName).ContainsKey(key);
            }
        }
    }
}
