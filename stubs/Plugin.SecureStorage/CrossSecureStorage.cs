// Stand-in for the Plugin.SecureStorage package (not served): only the members Dalvotra calls.
// The pairs are kept in $HOME/.dalvotra/securestorage.json, read anew on every call so that
// every instance (and a later run with the same HOME) sees the same values.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.SecureStorage.Abstractions;

namespace Plugin.SecureStorage.Abstractions
{
    public interface ISecureStorage
    {
        string GetValue(string key, string defaultValue = null);
        bool SetValue(string key, string value);
        bool HasKey(string key);
        bool DeleteKey(string key);
    }
}

namespace Plugin.SecureStorage
{
    public static class CrossSecureStorage
    {
        public static ISecureStorage Current { get; } = new FileSecureStorage();
    }

    internal sealed class FileSecureStorage : ISecureStorage
    {
        private static readonly object Gate = new object();

        public string GetValue(string key, string defaultValue = null)
        {
            CheckKey(key);
            lock (Gate)
            {
                return Read().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public bool SetValue(string key, string value)
        {
            CheckKey(key);
            lock (Gate)
            {
                var pairs = Read();
                pairs[key] = value;
                Write(pairs);
                return true;
            }
        }

        public bool HasKey(string key)
        {
            CheckKey(key);
            lock (Gate)
            {
                return Read().ContainsKey(key);
            }
        }

        public bool DeleteKey(string key)
        {
            CheckKey(key);
            lock (Gate)
            {
                var pairs = Read();
                if (!pairs.Remove(key))
                    return false;
                Write(pairs);
                return true;
            }
        }

        private static void CheckKey(string key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
        }

        private static string FilePath()
        {
            string home = Environment.GetEnvironmentVariable("HOME");
            if (string.IsNullOrEmpty(home))
                home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return Path.Combine(home, ".dalvotra", "securestorage.json");
        }

        private static Dictionary<string, string> Read()
        {
            string path = FilePath();
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                ?? new Dictionary<string, string>();
        }

        // Written to a temporary file first and then moved into place, so a reader never sees
        // half a file.
        private static void Write(Dictionary<string, string> pairs)
        {
            string path = FilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            // Values are written as readable JSON in this stub, whereas the plugin keeps them in
            // the platform's protected store, such as the Keychain on iOS.
            File.WriteAllText(temp, JsonConvert.SerializeObject(pairs, Formatting.Indented));
            if (File.Exists(path))
                File.Replace(temp, path, null);
            else
                File.Move(temp, path);
        }
    }
}
