/*
 * Persists across scenes and reports propsReady as true from its Start onward.
 */
using UnityEngine;

public class PropManager : MonoBehaviour
{
    public static PropManager inst;

    public bool propsReady;

    void Awake()
    {
        inst = this;
        DontDestroyOnLoad(this);
    }

    void Start()
    {
        propsReady = true;
    }
}
