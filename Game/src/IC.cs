/*
 * Marks all nine controller slots as free on Awake, and reads the joystick names in Start before
 * setting loaded.
 */
using UnityEngine;

/// <summary>
/// Input controllers: slot 0 is keyboard and mouse, slots 1-8 the joysticks.
/// </summary>
public class IC : MonoBehaviour
{
    public static IC inst;

    public bool[] availableIDs = new bool[9];
    public int masterID = 0;
    public bool loaded = false;
    public string[] joystickNames = new string[0];

    void Awake()
    {
        inst = this;
        DontDestroyOnLoad(this);
        for (int i = 0; i < availableIDs.Length; i++)
            availableIDs[i] = true;
    }

    void Start()
    {
        GetJoystickNames();
        // loaded turns true only after the first joystick read has filled joystickNames.
        loaded = true;
    }

    /// <summary>
    /// Refreshes the cached names on every call, so GetNumberOfJoysticks reads the current count.
    /// </summary>
    public string[] GetJoystickNames()
    {
        joystickNames = Input.GetJoystickNames();
        return joystickNames;
    }

    public int GetNumberOfJoysticks()
    {
        return GetJoystickNames().Length;
    }
}
