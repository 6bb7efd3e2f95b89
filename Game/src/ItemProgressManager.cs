using UnityEngine;

public class ItemProgressManager : MonoBehaviour
{
    public static ItemProgressManager inst;

    // Dragon health thresholds, falling from full health, each crossing earns a reward.
    public int[] rewardIntervals = { 1000000, 900000, 750000, 500000, 250000, 100000, 0 };

    void Awake()
    {
        inst = this;
        DontDestroyOnLoad(this);
    }

    void Start()
    {
        // The item data sits beside the code, so items are ready once this has started.
        Item.itemsReady = true;
    }

    /// <summary>
    /// The index of the interval the health falls in: the last threshold it has reached.
    /// </summary>
    public int GetRewardInterval(int health)
    {
        for (int i = rewardIntervals.Length - 1; i >= 0; i--)
        {
            if (health <= rewardIntervals[i])
                return i;
        }
        return 0;
    }
}
