/*
 * Starts the Steam API on Awake and records whether that worked. On failure it stores an error
 * text and returns before reading the user id and Big Picture mode. AchievementManager.Setup reads
 * Initialized, so Setup must run after this Awake.
 */
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static SteamManager inst;
    public static bool Initialized;
    public static string errorMessage = string.Empty;
    public static string steamUserID = string.Empty;
    public static bool isBigPicture;

    void Awake()
    {
        inst = this;
        DontDestroyOnLoad(this);

        Initialized = SteamAPI.Init();
        if (!Initialized)
        {
            errorMessage = "STEAM IS NOT RUNNING. PLEASE START STEAM AND RESTART THE GAME.";
            return;
        }

        steamUserID = SteamUser.GetSteamID().ToString();
        isBigPicture = SteamUtils.IsSteamInBigPictureMode();
    }

    /// <summary>
    /// Stores the achievement stats before the Steam API itself is shut down.
    /// </summary>
    public void Shutdown()
    {
        AchievementManager.Store();
    }
}
