/*
 * Data classes saved as XML, and the DataFile helper that reads and writes them under GM.dataPath.
 * Fields marked XmlIgnore belong to the running session and are not written, so after a load they
 * hold their initializer values. For an absent save, DataFile.Load returns a freshly built object,
 * so callers need no separate first-run path.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

public class Character
{
    [XmlIgnore] public PlayerController controller;
    public string name = string.Empty;
    public int level = 1;
    public Classes charClass;
    public InputMode inputMode;
    // Bindings of this session only; a loaded character starts unbound and local.
    [XmlIgnore] public int controllerID = -1;
    [XmlIgnore] public bool isLocal = true;
    [XmlIgnore] public int index;
    [XmlIgnore] public int cameraID;
    [XmlIgnore] public int networkID;
}

public class UserSettings
{
    public int defaultCharacterID;
    public string playername = string.Empty;
    public List<string> playedDailies = new List<string>();
    public int dragonTickets;
    public bool invertScroll;
    public float volumeSound = 1f;
}

public class DragonStats
{
    /// <summary>
    /// Starts at full health, which is the first threshold in ItemProgressManager.rewardIntervals.
    /// </summary>
    public int health = 1000000;
    public int rank;
    public int kills;
}

public class User
{
    public string identifier;
    public List<Character> characters = new List<Character>();
    public UserSettings s = new UserSettings();
    public DragonStats dragon = new DragonStats();
    [XmlIgnore] public bool isLoaded;

    public void SetPlayerName(string name)
    {
        s.playername = name;
    }
}

public class Adventure
{
    public string id;
    public string name;
    public string creator;
    public string creatorid;
    public string description;
    public int actualDiff = -1;
    public bool rewards;
    public int ratingCount;
    public float rating;
}

public class Campaign
{
    public string id;
    public string name;
    public string creator;
    public string creatorid;
    public List<string> adventureIDs = new List<string>();
}

public class CampaignProgress
{
    public string campaignID;
    public List<string> completedIDs = new List<string>();
}

public class Item
{
    /// <summary>
    /// This field is static, so XmlSerializer never writes it into saves; it becomes true once
    /// ItemProgressManager has started.
    /// </summary>
    public static bool itemsReady;
    public string id;
    public string name;
}

/// <summary>
/// Reads and writes the game's save files as XML under GM.dataPath.
/// </summary>
public static class DataFile
{
    public static string PathOf(string file)
    {
        return Path.Combine(GM.dataPath, file);
    }

    public static T Load<T>(string file) where T : new()
    {
        string path = PathOf(file);
        // A missing file gives a default-built T, such as an empty list or a new User.
        if (!File.Exists(path))
            return new T();
        using (FileStream fs = File.OpenRead(path))
            return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
    }

    public static void Save<T>(string file, T data)
    {
        string path = PathOf(file);
        // Creates any missing folders first, such as users/ for user files, because File.Create
        // fails without them; File.Create then overwrites an existing file.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (FileStream fs = File.Create(path))
            new XmlSerializer(typeof(T)).Serialize(fs, data);
    }
}
