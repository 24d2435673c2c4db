// Stand-in for the GameJolt API (GameJolt's servers and sign-in are not rebuilt): sign-in takes the user named
// by the environment variable GAMEJOLT_USER, and the data store is one in-memory key-value store for the process.
// Callbacks are answered at once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameJolt.API.Core
{
    public class MonoSingleton<T> where T : new()
    {
        public static T Instance { get; } = new T();
    }
}

namespace GameJolt.API.Objects
{
    public class User
    {
        public string Name { get; set; }
    }
}

namespace GameJolt.API
{
    public class Manager : Core.MonoSingleton<Manager>
    {
        public Objects.User CurrentUser { get; set; }
    }

    public static class DataStore
    {
        static readonly Dictionary<string, string> store = new Dictionary<string, string>();

        public static void Get(string key, bool global, Action<string> callback) => callback(store.GetValueOrDefault(key));

        public static void Set(string key, string value, bool global, Action<bool> callback)
        {
            store[key] = value;
            callback(true);
        }

        public static void Delete(string key, bool global, Action<bool> callback) => callback(store.Remove(key));

        public static void GetKeys(bool global, Action<string[]> callback) => callback(store.Keys.ToArray());

        // a new process starts with an empty store
        public static void Clear() => store.Clear();
    }
}

namespace GameJolt.UI
{
    public class Manager : API.Core.MonoSingleton<Manager>
    {
        public void ShowSignIn(Action<bool> signedInCallback)
        {
            string name = Environment.GetEnvironmentVariable("GAMEJOLT_USER");
            if (!string.IsNullOrEmpty(name)) API.Manager.Instance.CurrentUser = new API.Objects.User { Name = name };
            signedInCallback(!string.IsNullOrEmpty(name));
        }
    }
}
