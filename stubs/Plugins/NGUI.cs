// Stand-in for the NGUI source plug-in: widgets, panel, slider, camera, TweenAlpha, EventDelegate, NGUITools, NGUIText, RealTime.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }

    public GameObject cachedGameObject
    {
        get { return gameObject; }
    }
}

public class UIWidget : UIRect
{
    public int width = 100;
    public int height = 100;
    public Color color = Color.white;

    public override float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }

    // Nothing is drawn here, so there is no geometry to rebuild.
    public void MarkAsChanged()
    {
    }
}

public class UISprite : UIWidget
{
}

public class UILabel : UIWidget
{
    public string text = string.Empty;
    public int fontSize = 20;

    // Measured from the text without colour codes: longest line at half the font size per character, lines at the font size.
    public Vector2 printedSize
    {
        get
        {
            string[] lines = NGUIText.StripSymbols(text).Split('\n');
            int longest = 0;
            foreach (string l in lines)
                longest = Mathf.Max(longest, l.Length);
            return new Vector2(longest * fontSize / 2f, lines.Length * fontSize);
        }
    }
}

public class UIPanel : UIRect
{
    float panelAlpha = 1f;

    public override float alpha
    {
        get { return panelAlpha; }
        set { panelAlpha = value; }
    }
}

public class UISlider : MonoBehaviour
{
    public float value;
}

public class UICamera : MonoBehaviour
{
}

public static class NGUIText
{
    // Removes colour codes such as [ff0000] and [-], as the label shows the text.
    public static string StripSymbols(string text)
    {
        return Regex.Replace(text ?? string.Empty, @"\[([0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-)\]", string.Empty);
    }
}

public class EventDelegate
{
    public delegate void Callback();

    public Callback callback;
    public bool oneShot;

    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        EventDelegate d = new EventDelegate();
        d.callback = callback;
        d.oneShot = oneShot;
        list.Add(d);
        return d;
    }

    public static void Execute(List<EventDelegate> list)
    {
        foreach (EventDelegate d in list.ToArray())
        {
            if (d.oneShot)
                list.Remove(d);
            d.callback();
        }
    }
}

// Tweens the alpha of the widget or panel on its object in unscaled time, then disables itself and fires onFinished.
public class TweenAlpha : MonoBehaviour
{
    public float from, to, duration;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    float factor;
    UIRect rect;

    public float value
    {
        get { return rect != null ? rect.alpha : 1f; }
        set
        {
            if (rect != null)
                rect.alpha = value;
        }
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tw = go.GetComponent<TweenAlpha>() ?? go.AddComponent<TweenAlpha>();
        tw.rect = go.GetComponent<UIRect>();
        tw.from = tw.value;
        tw.to = alpha;
        tw.duration = duration;
        tw.factor = 0f;
        tw.enabled = true;
        if (duration <= 0f)
        {
            tw.value = alpha;
            tw.enabled = false;
        }
        return tw;
    }

    void Update()
    {
        factor += RealTime.deltaTime / duration;
        value = Mathf.Lerp(from, to, factor);
        if (factor >= 1f)
        {
            enabled = false;
            EventDelegate.Execute(onFinished);
        }
    }
}

public static class NGUITools
{
    public static void SetActive(GameObject go, bool state)
    {
        if (go != null)
            go.SetActive(state);
    }
}

public static class RealTime
{
    public static float deltaTime
    {
        get { return Time.unscaledDeltaTime; }
    }
}
