/// <summary>
/// Shared enumerations: UIDifficultyDisplay uses AdventureDifficulty's order as its label index,
/// and SoundManager uses MenuSFX's order as its clip index.
/// </summary>
public enum GameState
{
    Game,
    Editor
}

public enum Classes
{
    FireLord,
    MoonMage
}

public enum InputMode
{
    Mouse,
    Controller
}

public enum OnlineAccessState
{
    OK
}

public enum BadWordResult
{
    OK,
    EMPTY,
    SHORT,
    NONASCII,
    RESERVED,
    PUNCTUATION,
    BAD
}

public enum AdventureType
{
    Local,
    Map,
    Shipping
}

public enum AdventureDifficulty
{
    EASY,
    NORMAL,
    HARD,
    EXPERT
}

public enum MenuSFX
{
    StartAhhhShort
}
