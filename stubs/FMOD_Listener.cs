// Stand-in for FMOD_Listener, the listener component of FMOD's legacy Unity integration (global namespace; no audio is played).
public class FMOD_Listener : UnityEngine.MonoBehaviour { }
