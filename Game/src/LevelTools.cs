using System.Collections.Generic;

public static class LevelTools
{
    // What the level editor has copied.
    public static List<object> clipboard = new List<object>();

    public static void ClearClipboard()
    {
        clipboard.Clear();
    }
}
