/*
 * Keeps the scene's drop-in message in inst. TurnOff only hides its object, and inst stays set.
 */
using UnityEngine;

public class UIDropInMessage : MonoBehaviour
{
    public static UIDropInMessage inst;

    void Awake()
    {
        inst = this;
    }

    void OnDestroy()
    {
        if (inst == this)
            inst = null;
    }

    public void TurnOff()
    {
        gameObject.SetActive(false);
    }
}
