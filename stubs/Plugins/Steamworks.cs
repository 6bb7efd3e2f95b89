// Stand-in for the Steamworks plug-in: a sign-in service whose user comes from STEAM_USER_ID (a 64-bit id) and STEAM_PERSONA_NAME.
using System;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    public static class SteamAPI
    {
        internal static bool running;

        internal static ulong UserID
        {
            get
            {
                ulong id;
                return ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_USER_ID"), out id) ? id : 0;
            }
        }

        // Fails, as with no client running, unless STEAM_USER_ID names a user.
        public static bool Init()
        {
            running = UserID != 0;
            return running;
        }

        public static void Shutdown()
        {
            running = false;
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return new CSteamID(SteamAPI.UserID);
        }
    }

    public static class SteamFriends
    {
        // STEAM_PERSONA_NAME, or the user id when it is not set.
        public static string GetPersonaName()
        {
            return Environment.GetEnvironmentVariable("STEAM_PERSONA_NAME") ?? SteamAPI.UserID.ToString();
        }
    }

    public static class SteamUtils
    {
        public static bool IsSteamInBigPictureMode()
        {
            return false;
        }
    }

    // Stats live with the signed-in client: requests succeed while the API runs.
    public static class SteamUserStats
    {
        public static bool RequestCurrentStats()
        {
            return SteamAPI.running;
        }

        public static bool StoreStats()
        {
            return SteamAPI.running;
        }
    }
}
