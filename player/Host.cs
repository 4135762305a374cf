// The Unity player's part: starts the application on a data folder, with the game's static state as at
// a fresh start, registers the scenes and loads the first one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
    public static class Host
    {
        static List<KeyValuePair<FieldInfo, object>> statics;

        public static void Boot(string dataDir)
        {
            EngineLoop.Reset();
            RestoreStatics();
            Assets.Clear();
            Application.SetDataPath(System.IO.Path.GetFullPath(dataDir));
            Scenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            EngineLoop.RunFrames(1);
        }

        // The game's static fields (instances, events, flags) go back to their values at start.
        static void RestoreStatics()
        {
            if (statics == null)
            {
                statics = new List<KeyValuePair<FieldInfo, object>>();
                foreach (Type t in GameTypes())
                {
                    System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral && !f.IsInitOnly)
                            statics.Add(new KeyValuePair<FieldInfo, object>(f, f.GetValue(null)));
                }
            }
            foreach (KeyValuePair<FieldInfo, object> s in statics)
                s.Key.SetValue(null, s.Value);
        }

        // Every game type, and the closed generic bases (the singletons) that hold static state too.
        static IEnumerable<Type> GameTypes()
        {
            var types = new HashSet<Type>();
            foreach (Type t in typeof(GameController).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
                for (Type b = t; b != null && b.Assembly == t.Assembly; b = b.BaseType)
                    types.Add(b);
            return types;
        }
    }
}
