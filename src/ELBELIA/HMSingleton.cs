/*
 * Gives each MonoBehaviour type T one shared instance through Instance. The first call looks for
 * an existing T in the loaded scenes, and if none is found it creates a GameObject carrying a new
 * T. After the application quits, Instance returns null.
 */
using UnityEngine;
using ELBELIA;

namespace ELBELIA
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;
        /// <summary>
        /// Static fields of a generic class are separate for each closed type, so every T has its
        /// own _instance, lock and quit flag. The lock ensures two threads cannot both create an
        /// object for the same T.
        /// </summary>
        private static object _lock = new object();

        public static T Instance
        {
            get
            {
                // Once the application quits, this returns null so that late callers during shutdown
                // do not spawn a new object.
                if (applicationIsQuitting)
                {
                    return null;
                }

                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = (T)FindObjectOfType(typeof(T));
                        if (_instance == null)
                        {
                            var singletonObject = new GameObject("(singleton) " + typeof(T));
                            _instance = singletonObject.AddComponent<T>();
                            // The created object survives scene loads, so later scenes reuse it
                            // instead of creating another.
                            DontDestroyOnLoad(singletonObject);
                        }
                    }
                    return _instance;
                }
            }
        }

        private static bool applicationIsQuitting = false;

        void OnApplicationQuit()
        {
            applicationIsQuitting = true;
        }
    }
}
