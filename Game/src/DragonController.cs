using UnityEngine;

public class DragonController : MonoBehaviour
{
    public static DragonController inst;
    public bool encounterStarted;

    void Awake()
    {
        inst = this;
    }

    void OnDestroy()
    {
        if (inst == this)
            inst = null;
    }

    /// <summary>
    /// Starts the fight once the loading screen closes: the players leave the menu state.
    /// </summary>
    public void BeginDragonEncounter()
    {
        encounterStarted = true;
        GM.inst.SetPlayersMenuState(0, false);
    }
}
