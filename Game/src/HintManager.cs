/*
 * Holds the hint texts and returns one at random, drawing evenly from the general hints and the
 * hints for the character's class.
 */
using UnityEngine;

public class HintManager : MonoBehaviour
{
    public static HintManager inst;

    public string[] hints =
    {
        "HINT: AN ADVENTURE WITH A REWARD BADGE GIVES A REWARD THE FIRST TIME YOU PLAY IT EACH DAY.",
        "HINT: A SECOND CONTROLLER LETS A FRIEND JOIN ON THE SAME SCREEN.",
        "HINT: BUILD AND SHARE YOUR OWN ADVENTURES IN THE ADVENTURE CONSTRUCTION KIT.",
        "HINT: JOIN YOUR ADVENTURES INTO A CAMPAIGN.",
        "HINT: EVERY STEP THE DRAGON'S HEALTH FALLS BRINGS A NEW REWARD."
    };
    public string[] fireLordHints = { "HINT: A FRIEND WHO JOINS YOUR FIRE LORD PLAYS AS A MOON MAGE." };
    public string[] moonMageHints = { "HINT: A FRIEND WHO JOINS YOUR MOON MAGE PLAYS AS A FIRE LORD." };

    void Awake()
    {
        inst = this;
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// A random hint from the general ones and those of the character's class.
    /// </summary>
    public string GetHint(Character ch)
    {
        // A null character gets no class hints, and any class other than FireLord gets the
        // MoonMage hints.
        string[] own = ch == null ? new string[0] : ch.charClass == Classes.FireLord ? fireLordHints : moonMageHints;
        // The int form of Random.Range excludes its top value, so with 5 general hints and 1 class
        // hint, i runs from 0 to 5 and i = 5 returns own[0].
        int i = Random.Range(0, hints.Length + own.Length);
        return i < hints.Length ? hints[i] : own[i - hints.Length];
    }
}
