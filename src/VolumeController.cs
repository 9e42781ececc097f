/*
 * Forwards slider values to the exposed sfx and music parameters of an audio mixer and copies each
 * value onto mirror sliders, so several menus show the same levels.
 */
using UnityEngine;
using UnityEngine.UI;

//Handles global Audio Mixer parameter for "sfx" and "music" volume
public class VolumeController : MonoBehaviour {

    public UnityEngine.Audio.AudioMixer globalAudioMixer;

    //Other sounds and music sliders are for information sync purpose only!
    public System.Collections.Generic.List<Slider> OtherSoundSliders;
    public System.Collections.Generic.List<Slider> OtherMusicSliders;

    //Updates the global mixer sound effect parameter
    public void UpdateSFXVolume(float volume)
    {
        // The value is passed through unconverted, so the slider's range must match the mixer
        // parameter's units.
        globalAudioMixer.SetFloat("sfxVolume", volume);

        //Sync the sounds sliders
        foreach (var slider in OtherSoundSliders)
        {
            // A slider set to the value it already holds does not fire onValueChanged, so mirrors
            // wired back here do not loop.
            slider.value = volume;
        }
    }

    //Updates the global mixer music parameter
    public void UpdateMusicVolume(float volume)
    {
        globalAudioMixer.SetFloat("musicVolume", volume);

        //Sync the music sliders
        foreach (var slider in OtherMusicSliders)
        {
            slider.value = volume;
        }
    }
}
