// Stand-in for the FMOD Unity integration's StudioListener component and [EventRef] attribute (FMOD is not here,
// no audio is played): the listener only marks where the ears would be.
using UnityEngine;

namespace FMODUnity
{
    public class StudioListener : MonoBehaviour { }

    public class EventRefAttribute : PropertyAttribute { }
}
