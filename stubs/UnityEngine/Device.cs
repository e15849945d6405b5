// Stand-in for the Unity engine: the device side (Application, PlayerPrefs, SystemInfo, AndroidJava*, Social).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>Engine.DataPath, created if missing.</summary>
        public static string persistentDataPath { get { Directory.CreateDirectory(Engine.DataPath); return Engine.DataPath; } }
        /// <summary>
        /// Quit only sets Engine.QuitRequested here, while Unity's Quit shuts the running player
        /// down.
        /// </summary>
        public static void Quit() { Engine.QuitRequested = true; }
        /// <summary>
        /// The URL is only printed to the console, while Unity hands it to the device to open.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
        /// <summary>
        /// Only NotReachable or ReachableViaLocalAreaNetwork come back, decided by Engine.Offline,
        /// while Unity can also report ReachableViaCarrierDataNetwork.
        /// </summary>
        public static NetworkReachability internetReachability
        {
            get { return Engine.Offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; }
        }
    }

    /// <summary>Kept in Engine.DataPath/playerprefs.json, written on every change.</summary>
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, string> strings = new Dictionary<string, string>();
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
        }
        static readonly JsonSerializerOptions opts = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        static readonly object gate = new object();
        static Store store;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Engine.DataPath, "playerprefs.json"); } }

        internal static void Reload() { lock (gate) { store = null; loadedFrom = null; } }

        static Store S()
        {
            if (store == null || loadedFrom != Engine.DataPath)
            {
                loadedFrom = Engine.DataPath;
                store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), opts) ?? new Store() : new Store();
            }
            return store;
        }

        static void Write()
        {
            Directory.CreateDirectory(Engine.DataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(store, opts));
        }

        static void Drop(Store s, string key) { s.strings.Remove(key); s.ints.Remove(key); s.floats.Remove(key); }

        public static void SetString(string key, string value) { lock (gate) { var s = S(); Drop(s, key); s.strings[key] = value ?? ""; Write(); } }
        public static void SetInt(string key, int value) { lock (gate) { var s = S(); Drop(s, key); s.ints[key] = value; Write(); } }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { lock (gate) { string v; return S().strings.TryGetValue(key, out v) ? v : defaultValue; } }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { lock (gate) { int v; return S().ints.TryGetValue(key, out v) ? v : defaultValue; } }

        public static bool HasKey(string key) { lock (gate) { var s = S(); return s.strings.ContainsKey(key) || s.ints.ContainsKey(key) || s.floats.ContainsKey(key); } }
    }

    public static class SystemInfo
    {
        /// <summary>A fixed id, made once and kept in Engine.DataPath/device_id.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                var f = Path.Combine(Application.persistentDataPath, "device_id");
                if (File.Exists(f)) { var id = File.ReadAllText(f).Trim(); if (id.Length > 0) return id; }
                // A random GUID is saved to the file and reused, while Unity derives this id from
                // the device.
                var made = Guid.NewGuid().ToString("N");
                File.WriteAllText(f, made);
                return made;
            }
        }
    }

    /// <summary>Device stand-in: calls do nothing and answer empty objects or defaults, except java.lang.System.exit.</summary>
    public class AndroidJavaObject
    {
        readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className ?? ""; }

        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return Empty<T>(); }
        public void CallStatic(string methodName, params object[] args)
        {
            if (className == "java.lang.System" && methodName == "exit") Application.Quit();
        }
        public T CallStatic<T>(string methodName, params object[] args) { return Empty<T>(); }
        public T GetStatic<T>(string fieldName) { return Empty<T>(); }

        static T Empty<T>()
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject("");
            if (typeof(T) == typeof(AndroidJavaClass)) return (T)(object)new AndroidJavaClass("");
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    /// <summary>Social.localUser is the active platform's user; a sign-in plugin sets Social.Active.</summary>
    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new Local();
        public static ILocalUser localUser { get { return Active.localUser; } }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    /// <summary>The platform before any plugin is active: nobody can sign in.</summary>
    public class Local : ISocialPlatform
    {
        class User : ILocalUser
        {
            public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
        }
        readonly User user = new User();
        public ILocalUser localUser { get { return user; } }
    }
}
