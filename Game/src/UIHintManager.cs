/*
 * Keeps the scene's hint UI in inst. Shutdown halts its coroutines and deactivates its object,
 * while inst stays set.
 */
using UnityEngine;

public class UIHintManager : MonoBehaviour
{
    public static UIHintManager inst;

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
