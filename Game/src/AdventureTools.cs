using System.Collections.Generic;

public class AdventureRating
{
    public string adventureID;
    public int rating;
}

public class ModerationEntry
{
    public string adventureID;
    public bool approved;
}

/// <summary>
/// Ratings and moderation verdicts on adventures, kept in lists and saved to files.
/// </summary>
public class AdventureTools
{
    public bool isGrabbingInEditor;
    public List<AdventureRating> ratings = new List<AdventureRating>();
    public List<ModerationEntry> moderation = new List<ModerationEntry>();

    public void Load()
    {
        ratings = DataFile.Load<List<AdventureRating>>("ratings.xml");
        moderation = DataFile.Load<List<ModerationEntry>>("moderation.xml");
    }

    /// <summary>
    /// Fills each local adventure's rating count and average from the ratings held.
    /// </summary>
    public void GetAdventureStats()
    {
        foreach (Adventure a in AdventureManager.inst.adventuresLocal)
        {
            List<AdventureRating> r = ratings.FindAll(z => z.adventureID == a.id);
            a.ratingCount = r.Count;
            a.rating = 0f;
            foreach (AdventureRating x in r)
                a.rating += (float)x.rating / r.Count;
        }
    }

    public void Save_Ratings()
    {
        DataFile.Save("ratings.xml", ratings);
    }

    public void Save_Moderation()
    {
        DataFile.Save("moderation.xml", moderation);
    }
}
