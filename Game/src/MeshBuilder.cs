/*
 * Persists across scenes and tracks the objects built for the current level, so they can be
 * dropped together.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshBuilder : MonoBehaviour
{
    public static MeshBuilder inst;

    // The objects built for the current level.
    public List<GameObject> levelObjects = new List<GameObject>();

    void Awake()
    {
        inst = this;
        DontDestroyOnLoad(this);
    }

    public void ClearLevelData(bool destroyObjects)
    {
        // With false, the objects stay in the scene and only the list forgets them.
        if (destroyObjects)
        {
            foreach (GameObject o in levelObjects)
            {
                if (o != null)
                    Destroy(o);
            }
        }
        levelObjects.Clear();
    }
}
