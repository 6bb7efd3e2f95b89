/*
 * Keeps the scene's checkpoint UI in inst. Shutdown halts its coroutines and deactivates its
 * object, while inst is cleared only on destroy.
 */
using UnityEngine;

public class UICheckpoint : MonoBehaviour
{
    public static UICheckpoint inst;

    void Awake()
    {
        inst = this;
    }

    void OnDestroy()
    {
        if (inst == this)
            inst = null;
    }

    public void Shutdown()
    {
        StopAllCoroutines();
        gameObject.SetActive(false);
    }
}
