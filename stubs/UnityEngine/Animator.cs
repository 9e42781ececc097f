// Stand-in for UnityEngine.Animator (Unity is not here): keeps its parameters; no state machine runs, so triggers stay set.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [System.NonSerialized] private Dictionary<string, bool> m_Bools;

        public void SetBool(string name, bool value) { (m_Bools ??= new Dictionary<string, bool>())[name] = value; }
        public bool GetBool(string name) { bool b; return m_Bools != null && m_Bools.TryGetValue(name, out b) && b; }
        public void SetTrigger(string name) { SetBool(name, true); }
    }
}
