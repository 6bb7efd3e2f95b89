/*
 * Keeps the scene's campaign loader in inst along with an open flag, and nothing more.
 */
using UnityEngine;

public class UICampaignLoader : MonoBehaviour
{
    public static UICampaignLoader inst;
    public bool open;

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
