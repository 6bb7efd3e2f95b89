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

    // The types read from their files; a reset empties it, so the emptied lists do not overwrite the saved ones.
    HashSet<AdventureType> loaded = new HashSet<AdventureType>();

    void Awake()
    {
        inst = this;
        DontDestroyOnLoad(this);
        Load(AdventureType.Map);
        Load(AdventureType.Shipping);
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

    void Load(AdventureType type)
    {
        List<Adventure> list = ListOf(type);
        list.Clear();
        list.AddRange(DataFile.Load<List<Adventure>>(FileOf(type)));
        loaded.Add(type);
    }

    /// <summary>
    /// Reads the adventures made on this machine.
    /// </summary>
    public void Load_InternalAdventures()
    {
        Load(AdventureType.Local);
    }

    public void Save_InternalAdventures(AdventureType type)
    {
        if (loaded.Contains(type))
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
        loaded.Clear();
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
