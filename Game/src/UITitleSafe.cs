using UnityEngine;

/// <summary>
/// Keeps a UI anchor inside the title-safe area, a share of the screen around its centre.
/// </summary>
public class UITitleSafe : MonoBehaviour
{
    // -1, 0 or 1 on each axis: the edge or centre it keeps to.
    public Vector2 side;
    public float safeArea = 0.9f;

    public void Start()
    {
        if (!GM.inst.titleSafeAnchors.Contains(this))
            GM.inst.titleSafeAnchors.Add(this);

        transform.localPosition = new Vector3(side.x * Screen.width * safeArea / 2f, side.y * Screen.height * safeArea / 2f, 0f);
    }
}
