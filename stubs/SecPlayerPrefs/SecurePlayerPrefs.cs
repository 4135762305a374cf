// Stand-in for the SecPlayerPrefs plugin: plain values kept in UnityEngine.PlayerPrefs under a key prefix.
using UnityEngine;

namespace SecPlayerPrefs
{
    public static class SecurePlayerPrefs
    {
        const string Prefix = "sec.";

        public static bool HasKey(string key) { return PlayerPrefs.HasKey(Prefix + key); }

        public static int GetInt(string key) { return PlayerPrefs.GetInt(Prefix + key, 0); }

        public static void SetInt(string key, int value) { PlayerPrefs.SetInt(Prefix + key, value); }

        public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(Prefix + key); }

        // PlayerPrefs cannot list keys, so this clears the whole shared store, as the plugin over it does.
        public static void DeleteAll() { PlayerPrefs.DeleteAll(); }

        public static void Save() { PlayerPrefs.Save(); }
    }
}
