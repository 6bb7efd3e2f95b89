using UnityEngine;

public class NM : MonoBehaviour
{
    public static NM inst;

    public bool waitingForPing;
    public bool isOnlineGame;
    public bool inTransition;
    public bool blockCallbacks;

    void Awake()
    {
        inst = this;
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// With no connection to the cloud the game goes on as an offline game.
    /// </summary>
    public void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        uTools.Log("Could not connect to the network: " + cause + ", playing offline", Color.yellow);
        waitingForPing = false;
        isOnlineGame = false;
        PhotonNetwork.offlineMode = true;
    }
}
