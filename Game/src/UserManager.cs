/*
 * Loads and saves up to two users, master and slave, each to users/<id>.xml through DataFile.
 * CreateUser fills one slot and replaces any user already there. Saving writes only the slots that
 * hold a loaded user.
 */
using UnityEngine;

public class UserManager : MonoBehaviour
{
    public static UserManager inst;
    public static User master;
    public static User slave;

    void Awake()
    {
        inst = this;
        DontDestroyOnLoad(this);
        // Awake empties both slots, dropping any users held from before.
        master = slave = null;
    }

    static string FileOf(string id)
    {
        return "users/" + id + ".xml";
    }

    /// <summary>
    /// Loads the user saved under the id, or makes a new one, and marks it loaded.
    /// </summary>
    public User CreateUser(string id, bool isMaster)
    {
        User u = DataFile.Load<User>(FileOf(id));
        // The id from the argument overrides any stored identifier, so a save always goes back to
        // the file it was read from.
        u.identifier = id;
        u.isLoaded = true;
        if (isMaster)
            master = u;
        else
            slave = u;
        return u;
    }

    public void SaveAllCharacters()
    {
        SaveAllUserData(false);
    }

    public void SaveAllUserData(bool showMessage)
    {
        foreach (User u in new User[] { master, slave })
        {
            if (u != null && u.isLoaded)
                DataFile.Save(FileOf(u.identifier), u);
        }

        if (showMessage)
            GM.inst.ShowMessage("GAME SAVED", 0, 2f);
    }
}
