/*
 * Keeps the scene's CameraManager in inst and clears it on destroy, but only if no newer instance
 * has replaced it.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour
{
    public static CameraManager inst;
    public bool isSplitscreen;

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
