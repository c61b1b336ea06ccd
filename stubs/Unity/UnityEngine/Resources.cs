// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // No assets ship with the scripts: every path loads a blank asset of the type asked for (kept per path).
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance == typeof(Object) ? typeof(GameObject) : systemTypeInstance;
            string key = type.FullName + ":" + path;
            Object asset;
            if (loaded.TryGetValue(key, out asset) && asset != null)
            {
                return asset;
            }
            string name = path.Substring(path.LastIndexOf('/') + 1);
            asset = Placeholders.Asset(type, name);
            loaded[key] = asset;
            return asset;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
