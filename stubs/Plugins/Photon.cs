// Stand-in for the networking client plug-in (PhotonNetwork and friends); the cloud is a game server not rebuilt here, so nothing connects.
using System.Collections.Generic;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
    }
}

public enum CloudRegionCode
{
    eu,
    us,
    asia,
    jp,
    none
}

public enum DisconnectCause
{
    ExceptionOnConnect,
    SecurityExceptionOnConnect
}

public class Region
{
    public CloudRegionCode Code;
}

public class Room
{
    public string name;
    public ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();

    public Room(string name)
    {
        this.name = name;
    }

    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet)
    {
        foreach (KeyValuePair<object, object> p in propertiesToSet)
            customProperties[p.Key] = p.Value;
    }
}

public class NetworkingPeer
{
    public List<Region> AvailableRegions = new List<Region>();
}

public static class PhotonHandler
{
    public static CloudRegionCode BestRegionCodeCurrently = CloudRegionCode.none;
    public static CloudRegionCode BestRegionCodeInPreferences = CloudRegionCode.none;
}

// room and isMasterClient are what a joined room would report; with no cloud they stay unset unless a test sets them.
public static class PhotonNetwork
{
    public static Room room;
    public static bool isMasterClient;
    public static bool offlineMode;
    public static NetworkingPeer networkingPeer = new NetworkingPeer();

    // No cloud server is reachable here.
    public static bool ConnectToBestCloudServer(string gameVersion)
    {
        return false;
    }

    public static void Destroy(GameObject targetGo)
    {
        Object.Destroy(targetGo);
    }
}
