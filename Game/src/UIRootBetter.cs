using System.Collections.Generic;
using UnityEngine;

public class UIRootBetter : MonoBehaviour
{
    public static UIRootBetter inst;
    public static List<UIRootBetter> instances = new List<UIRootBetter>();

    public int manualHeight = 1080;

    void Awake()
    {
        inst = this;
        instances.Add(this);
    }

    void OnDestroy()
    {
        instances.Remove(this);
    }

    /// <summary>
    /// Sizes the UI to the screen height, scaled by GM.uiSizeMultiplier.
    /// </summary>
    public void SetResolution()
    {
        manualHeight = Mathf.RoundToInt(Screen.height / GM.uiSizeMultiplier);
    }
}
