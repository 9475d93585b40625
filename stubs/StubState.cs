// Stand-in support: the state of the stand-in devices and services (BIOS, smart card reader and
// card, fingerprint sensor, policies). Each device keeps plain "key=value" lines in a text file
// "<device>.txt" in the folder named by the environment variable PREBOOT_STUB_STATE (default: the
// folder "preboot-stubs" in the temporary folder). Files are read on every call and written on every
// change, so a person or a test can edit them while the program runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Stubs
{
    public static class StubState
    {
        public static string Folder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("PREBOOT_STUB_STATE");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Path.GetTempPath(), "preboot-stubs");
                return dir;
            }
        }

        static string PathOf(string device)
        {
            return Path.Combine(Folder, device + ".txt");
        }

        public static Dictionary<string, string> Load(string device)
        {
            var values = new Dictionary<string, string>();
            string file = PathOf(device);
            if (!File.Exists(file))
                return values;
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.StartsWith("#"))
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
            }
            return values;
        }

        public static void Save(string device, Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Folder);
            var text = new StringBuilder();
            foreach (var pair in values)
                text.Append(pair.Key).Append('=').Append(pair.Value).Append('\n');
            File.WriteAllText(PathOf(device), text.ToString());
        }

        public static string Get(string device, string key, string fallback)
        {
            string value;
            return Load(device).TryGetValue(key, out value) ? value : fallback;
        }

        public static bool GetBool(string device, string key, bool fallback)
        {
            string value = Get(device, key, null);
            return value == null ? fallback : value.Trim() == "1" || value.Trim().ToLower() == "true";
        }

        public static int GetInt(string device, string key, int fallback)
        {
            int value;
            return int.TryParse(Get(device, key, null), out value) ? value : fallback;
        }

        public static void Set(string device, string key, string value)
        {
            var values = Load(device);
            if (value == null)
                values.Remove(key);
            else
                values[key] = value;
            Save(device, values);
        }

        public static void SetBool(string device, string key, bool value)
        {
            Set(device, key, value ? "1" : "0");
        }
    }
}
