// Stand-in for UnityEngine.ScriptableObject (Unity is not here): a data asset; never gets lifecycle calls.
using System;
using StandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject() { Lifecycle.Register(this); }
        public static T CreateInstance<T>() where T : ScriptableObject { var o = (T)Activator.CreateInstance(typeof(T), true); StandIn.Cloner.InitSerialized(o); return o; }
    }
}
