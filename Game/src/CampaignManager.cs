/*
 * Keeps the campaign lists and the per-campaign progress in memory, each saved to its own XML file
 * through DataFile. Awake reads the online, deleted and progress files at once. The local list
 * stays empty until LoadCampaigns_Local is called, and each Save method writes whatever its list
 * holds at that moment.
 */
using System.Collections.Generic;
using UnityEngine;

public class CampaignManager : MonoBehaviour
{
    public static CampaignManager inst;

    public List<Campaign> localCampaigns = new List<Campaign>();
    public List<Campaign> onlineCampaigns = new List<Campaign>();
    public List<Campaign> deletedCampaigns = new List<Campaign>();
    public List<CampaignProgress> progress = new List<CampaignProgress>();

    void Awake()
    {
        inst = this;
        DontDestroyOnLoad(this);
        // When the file is missing, DataFile.Load gives a new empty list, so a first run starts
        // with empty lists rather than null.
        onlineCampaigns = DataFile.Load<List<Campaign>>("campaigns_online.xml");
        deletedCampaigns = DataFile.Load<List<Campaign>>("campaigns_deleted.xml");
        progress = DataFile.Load<List<CampaignProgress>>("campaigns_progress.xml");
    }

    public void LoadCampaigns_Local()
    {
        localCampaigns = DataFile.Load<List<Campaign>>("campaigns_local.xml");
    }

    public void SaveCampaigns_Local()
    {
        DataFile.Save("campaigns_local.xml", localCampaigns);
    }

    public void SaveCampaigns_Online()
    {
        DataFile.Save("campaigns_online.xml", onlineCampaigns);
    }

    public void SaveCampaigns_Deleted()
    {
        DataFile.Save("campaigns_deleted.xml", deletedCampaigns);
    }

    public void SaveCampaigns_Progress()
    {
        DataFile.Save("campaigns_progress.xml", progress);
    }
}
