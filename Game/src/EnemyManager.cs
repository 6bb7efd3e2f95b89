/*
 * Persists across scenes, sets enemiesReady in Start and holds the enemy objects that
 * KillAllEnemiesNOW removes over the network.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyManager : MonoBehaviour
{
    public static EnemyManager inst;

    public bool enemiesReady;
    public List<GameObject> enemies = new List<GameObject>();

    void Awake()
    {
        inst = this;
        DontDestroyOnLoad(this);
    }

    void Start()
    {
        enemiesReady = true;
    }

    public void KillAllEnemiesNOW()
    {
        // Entries already destroyed compare equal to null in Unity and are skipped; the list is
        // emptied either way.
        foreach (GameObject e in enemies)
        {
            if (e != null)
                PhotonNetwork.Destroy(e);
        }
        enemies.Clear();
    }
}
