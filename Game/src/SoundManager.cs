/*
 * Plays menu sound effects through one source at the game's sound volume, and only when GM allows
 * sound effects.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager inst;

    // Indexed by MenuSFX.
    public AudioClip[] menuSFX = new AudioClip[0];
    public AudioSource source;
    public MenuSFX lastPlayed;
    public float lastVolume;

    void Awake()
    {
        inst = this;
        DontDestroyOnLoad(this);
    }

    public void PlayMenuSFX(MenuSFX sfx)
    {
        if (!GM.CanSFX())
            return;

        // These values are recorded before the clip check, so they change even when nothing is
        // heard.
        lastPlayed = sfx;
        lastVolume = GM.GetSoundVolume();
        // An enum value beyond the end of the clip array plays nothing rather than throwing.
        if (source != null && (int)sfx < menuSFX.Length)
            source.PlayOneShot(menuSFX[(int)sfx], lastVolume);
    }
}
