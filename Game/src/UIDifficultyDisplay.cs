/*
 * Fills its labels with difficulty names by index, so labels[2] shows HARD.
 */
using UnityEngine;

public class UIDifficultyDisplay : MonoBehaviour
{
    // One label per AdventureDifficulty.
    public UILabel[] labels = new UILabel[0];

    public void Populate()
    {
        for (int i = 0; i < labels.Length; i++)
            labels[i].text = ((AdventureDifficulty)i).ToString();
    }
}
