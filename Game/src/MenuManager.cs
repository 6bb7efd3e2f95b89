/*
 * Keeps the scene's menu manager in inst and sets menuLoaded and ready in Start, so both read
 * false until Start has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    public static MenuManager inst;
    public bool ready;
    public bool menuLoaded;
    public List<GameObject> mapSpinners = new List<GameObject>();

    void Awake()
    {
        inst = this;
    }

    void OnDestroy()
    {
        if (inst == this)
            inst = null;
    }

    void Start()
    {
        menuLoaded = true;
        ready = true;
    }
}
