// Stand-in for Xamarin.Essentials.SecureStorage (the served netstandard build of Xamarin.Essentials
// throws). Only the members the app calls. Values are kept, unencrypted, in a plain file
// ApplicationData/Bririvo/secure-storage.txt (one "key=value" line each, both URI-escaped), so they
// survive a restart. The folder is resolved at each call (on Linux it follows XDG_CONFIG_HOME).
// The tasks complete synchronously: the app blocks on GetAsync(..).Result on the UI thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly object _lock = new object();

        public static Task<string> GetAsync(string key)
        {
            lock (_lock)
            {
                Read().TryGetValue(key, out var value);
                return Task.FromResult(value);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (_lock)
            {
                var values = Read();
                values[key] = value;
                Write(values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (_lock)
            {
                var values = Read();
                if (!values.Remove(key)) return false;
                Write(values);
                return true;
            }
        }

        private static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Bririvo", "secure-storage.txt");

        private static Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(FilePath)) return values;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                var i = line.IndexOf('=');
                if (i > 0)
                    values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
            }
            return values;
        }

        private static void Write(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, values.Select(o => Uri.EscapeDataString(o.Key) + "=" + Uri.EscapeDataString(o.Value)));
        }
    }
}
