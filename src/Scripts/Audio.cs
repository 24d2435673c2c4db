/*
 * Applies the saved music and sound-effect volumes to an audio mixer at start, and exposes setters
 * that other code can call to change them later.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class Audio : MonoBehaviour
{
    public AudioMixer masterMixer;

    public GameObject SettingsTransfer;

    // Use this for initialization
    void Start ()
    {
        SettingsTransfer = GameObject.FindGameObjectWithTag("SettingsTransfer");

        setMusic(SettingsTransfer.GetComponent<SettingsTransfer>().settings.music_volume);
        setSFX(SettingsTransfer.GetComponent<SettingsTransfer>().settings.sfx_volume);
    }

    public void setSFX(float vol)
    {
        // The value goes into the mixer's exposed parameter unchanged, so it must already be in
        // the mixer's own units.
        masterMixer.SetFloat("sfxVol", vol);
    }

    public void setMusic(float vol)
    {
        masterMixer.SetFloat("musicVol", vol);
    }
}
