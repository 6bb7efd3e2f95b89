/*
 * Keeps the scene's LevelManager in inst and clears it on destroy only if it is still the current
 * one.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    public static LevelManager inst;

    void Awake()
    {
        inst = this;
    }

    void OnDestroy()
    {
        if (inst == this)
            inst = null;
    }
}
