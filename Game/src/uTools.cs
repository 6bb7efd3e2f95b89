/*
 * Wraps Unity's Debug logging with a shared static level filter and colored rich-text output, and
 * converts between 0–1 Color values, 0–255 values and hex strings. The colored overloads check
 * logLevel before formatting anything. The overloads taking a Color build their tag through
 * Color2HTML, which scales the color with Normalised2RGB.
 */
using UnityEngine;

public class uTools {

    public enum LogLevels{
		Off = 0,
		Messages,
		Warnings,
		Errors	
	}

	/// <summary>
	/// Defaults to Errors, so colored messages and warnings stay silent until the level is raised;
	/// a call passes when logLevel is at or above its enum value.
	/// </summary>
	private static LogLevels _logLevel = LogLevels.Errors;
	public static LogLevels logLevel	
	{		
		get		
		{
			return _logLevel;
		}		
		set		
		{			
			_logLevel = value;	
		}
	}
	
	/// <summary>
	/// The three overloads without a color never check logLevel.
	/// </summary>
	public static void Log(string txt)
	{
		Debug.Log(txt);
	}
	public static void LogWarning(string txt)
	{
		Debug.LogWarning(txt);
	}
	public static void LogError(string txt)
	{
		Debug.LogError(txt);
	}

	public static void Log(string txt, Color col)
	{
		if (logLevel >= LogLevels.Messages)
		{
			Debug.Log(string.Format("<color=\"{0}\">{1}</color>", Color2HTML(col), txt));
		}
	}

	/// <summary>
	/// col is hex digits without '#' because the format adds it, e.g. "FF0000".
	/// </summary>
	public static void Log(string txt, string col)
	{
		if (logLevel >= LogLevels.Messages)
		{
			Debug.Log(string.Format("<color=\"#{0}\">{1}</color>", col, txt));
		}
	}

	public static void LogWarning(string txt, Color col)
	{
        if (logLevel >= LogLevels.Warnings)
		{
			Debug.LogWarning(string.Format("<color=\"{0}\">{1}</color>", Color2HTML(col), txt));
		}
	}

    public static void LogWarning(string txt, string col)
    {
        if (logLevel >= LogLevels.Warnings)
		{
			Debug.LogWarning(string.Format("<color=\"#{0}\">{1}</color>", col, txt));
		}
    }

    public static void LogError(string txt, Color col)
    {
		if (logLevel >= LogLevels.Errors)
		{
			Debug.LogError(string.Format("<color=\"{0}\">{1}</color>", Color2HTML(col), txt));
		}
    }

    public static void LogError(string txt, string col)
    {
        if (logLevel >= LogLevels.Errors)
		{
			Debug.LogError(string.Format("<color=\"#{0}\">{1}</color>", col, txt));
		}
    }

	public static string Color2HTML (Color c)
	{
		Vector4 RGBA = uTools.Normalised2RGB(c.r, c.g, c.b, c.a);
		// Alpha is dropped and the casts truncate: r 0.5 gives 127.5, then 127, written "7F".
		return string.Format("#{0:X2}{1:X2}{2:X2}", (int)RGBA.x, (int)RGBA.y, (int)RGBA.z);
	}
	public static string RGB2HTML (int r, int g, int b)
	{
		return string.Format ("#{0:X2}{1:X2}{2:X2}", r, g, b);
	}

	/// <summary>
	/// Expects 0–255 inputs; the default alpha 255 becomes 1.
	/// </summary>
	public static Color RGB2Color (float r, float g, float b, float a = 255f)
	{
		return new Color(r/255, g/255, b/255, a/255);
	}
	public static Vector4 Color2RGB (Color c)
	{
		return new Vector4(c.r*255f, c.g*255f, c.b*255f, c.a*255f);
	}
    public static Vector4 Normalised2RGB(float r, float g, float b, float a)
    {
        return new Vector4(r * 255f, g * 255f, b * 255f, a * 255f);
    }
}
