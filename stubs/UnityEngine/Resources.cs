// Stand-in for UnityEngine.Resources (Unity is not here): answers from the assets the host registered
// (StandIn.Engine.RegisterAsset) and from every live object.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public static class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            path = path.Trim('/');
            foreach (var (assetPath, asset) in Engine.s_assets)
            {
                if (path.Length > 0 && assetPath != path && !assetPath.StartsWith(path + "/")) continue;
                if (asset is T t && t) list.Add(t);
                else if (asset is GameObject go && go && go.GetComponent(typeof(T)) is T c) list.Add(c);
            }
            return list.ToArray();
        }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in Lifecycle.AllObjects()) if (o is T t) list.Add(t);
            return list.ToArray();
        }
    }
}
