using System.Collections.Generic;
using UnityEngine;

public class AdventureManager : MonoBehaviour
{
    public static AdventureManager inst;

    public List<Adventure> adventuresLocal = new List<Adventure>();
    public List<Adventure> adventuresMap = new List<Adventure>();
    public List<Adventure> adventuresShipping = new List<Adventure>();
    public List<string> dailyRewardIDs = new List<string>();
    public Adventure network_Adventure;
    public bool needsSaving;
    public AdventureTools adventureTools = new AdventureTools();

    // False after a reset, so the emptied lists do not overwrite the saved ones.
    bool loaded;

    void Awake()
    {
        inst = this;
        DontDestroyOnLoad(this);
        Load_InternalAdventures();
        adventureTools.Load();
    }

    List<Adventure> ListOf(AdventureType type)
    {
        return type == AdventureType.Local ? adventuresLocal : type == AdventureType.Map ? adventuresMap : adventuresShipping;
    }

    static string FileOf(AdventureType type)
    {
        return "adventures_" + type.ToString().ToLower() + ".xml";
    }

    public void Load_InternalAdventures()
    {
        foreach (AdventureType t in new[] { AdventureType.Local, AdventureType.Map, AdventureType.Shipping })
        {
            List<Adventure> list = ListOf(t);
            list.Clear();
            list.AddRange(DataFile.Load<List<Adventure>>(FileOf(t)));
        }
        loaded = true;
    }

    public void Save_InternalAdventures(AdventureType type)
    {
        if (loaded)
            DataFile.Save(FileOf(type), ListOf(type));
    }

    public void KillAllDataForReset()
    {
        adventuresLocal.Clear();
        adventuresMap.Clear();
        adventuresShipping.Clear();
        dailyRewardIDs.Clear();
        network_Adventure = null;
        needsSaving = false;
        loaded = false;
    }

    /// <summary>
    /// Makes the adventure the one played online and names it on the room for the other players.
    /// </summary>
    public void GetAdventureForOnlinePlay(Adventure a)
    {
        network_Adventure = a;
        if (PhotonNetwork.room != null)
        {
            ExitGames.Client.Photon.Hashtable table = new ExitGames.Client.Photon.Hashtable();
            table.Add("ADV", a.id);
            PhotonNetwork.room.SetCustomProperties(table);
        }
    }
}
