/*
 * Asks Steam for the user's current stats once Steam is initialized, and stores the stats back
 * only if that request was sent.
 */
using Steamworks;

public static class AchievementManager
{
    public static bool statsRequested;

    public static void Setup()
    {
        statsRequested = SteamManager.Initialized && SteamUserStats.RequestCurrentStats();
    }

    public static void Store()
    {
        if (statsRequested)
            SteamUserStats.StoreStats();
    }
}
