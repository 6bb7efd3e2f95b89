/*
 * Boots the game and then stays alive across scene loads as the shared host for global UI and
 * services. Start runs once: it fades in the logo, probes the internet, waits for Steam, creates
 * the user, picks a resolution, connects to Photon only if the probe succeeded, waits for the
 * user's data to load, and then advances to the next setup scene. LoadLevelNow drives every scene
 * change and can run only one at a time, using currentlyLoading. logoCounter chooses which
 * transition plays around each load, and the static theCharacters list is cleared before each
 * switch. The same object also owns the message panels, the loading screens, the reference-counted
 * spinner, the black fader, the text filters, resolution and fullscreen switching, and a quit path
 * that saves data before it lets the application close.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Pathfinding.Serialization;
using Pathfinding.Serialization.JsonFx;
using System.Text.RegularExpressions;
using Steamworks;

/// <summary>
/// Other code reaches this component through the static inst field, which Awake sets. The object
/// survives scene loads, so the UI objects it references survive them too.
/// </summary>
public class GM : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. If a second GM ever woke up, it would replace this reference with itself.
    /// </summary>
    public static GM inst;
    public GameState state;
    public GameObject quitMessage;
    public Font boldFont;

    /// <summary>
    /// Set to true once OnApplicationQuit gets past its two early-return guards. Nothing here sets
    /// it back to false.
    /// </summary>
    public static bool isQuitting = false;

    public bool spawningLocalCoOpPlayer = false;
    public int spawningLocalCoOpID = -1;

    #region Versioning and Community Reports
    /// <summary>
    /// This build number appears in versionLabel with one decimal place, so 10.2f displays as
    /// "10.2". It is logged at startup together with the other version fields.
    /// </summary>
    public static float version = 10.2f;
    public static string releaseVersion = "1.1.6";
    /// <summary>
    /// Start passes this string to PhotonNetwork.ConnectToBestCloudServer as the game version.
    /// Photon only puts clients that share the same version string into the same session pool.
    /// </summary>
    public static string networkVersion = "5.5";
    public static int cVersion = 3;
    public static int xpVersion = 1;
    public static int mVersion = 9;
    public static int dVersion = 2;
    public static int rVersion = 1;
    public static int cpVersion = 1;
    public static int repVersion = 1;
    #endregion

    #region Graphics
    public Shader newLightingShader;
    public Texture2D lightTextureOverride;
    public static float uiSizeMultiplier = 1;
    #endregion

    public GameObject panel_SetPlayername;
    public string localNameChange = string.Empty;
    public string adventureToLoad = string.Empty;
    public string specialDownload = string.Empty;

    public static int currentWeek = -1;
    public static int currentMonth = -1;

    public bool firstMenuSpawn = true;

    public static bool isCommunity = false;

	/// <summary>
	/// Start adds one to this count for each failed connectivity probe and resets it to 0 on
	/// success. The Photon connection is attempted only while the count is 0.
	/// </summary>
	public static int internetFailCount = 0;
    public static bool resetReportid = false;
    public static bool hasInternet = true;

    /// <summary>
    /// Cleared in Awake and again before the dragon-lair or editor branches of LoadLevelNow.
    /// </summary>
    public static Dictionary<int, int> splitScreenChar = new Dictionary<int, int>();
    /// <summary>
    /// Holds the characters in the current session, both local ones and network clones. A
    /// Character's index field records its position at the moment it was added, and later removals
    /// do not renumber the rest. LoadLevelNow and ClearGameAskForNewMaster both empty the list.
    /// </summary>
    public static List<Character> theCharacters = new List<Character>();

    private bool isCampaign = false;
	/// <summary>
	/// The setter always stores the flag locally. When this client is the master client of a Photon
	/// room, it also publishes the flag as the "CAMP" room custom property so other clients in the
	/// room can read it.
	/// </summary>
	public bool adventureIsCampaign
	{
		get
		{
			return isCampaign;
		}
		set
		{
			isCampaign = value;
			if (PhotonNetwork.room != null && PhotonNetwork.isMasterClient)
			{
				ExitGames.Client.Photon.Hashtable table = new ExitGames.Client.Photon.Hashtable();
				table.Add("CAMP", isCampaign);
				PhotonNetwork.room.SetCustomProperties(table);
			}
		}
	}

	public static bool publishWarning = false;

	public UIRootBetter betterRoot;
	public UILabel versionLabel;
	public Color[] keyColors;

	#region Startup Screen
	/// <summary>
	/// Counts completed LoadLevelNow scene loads and selects the transition for the next one. At 0
	/// the message panel is closed; at 1 the logo fade plays; at 2 or 3 there is no transition;
	/// above 3 the screen fades to black and a loading screen is shown. ClearGameAskForNewMaster
	/// sets it back to 1.
	/// </summary>
	public int logoCounter = 0;
	public GameObject sprocketLogo;
    public GameObject lorlatixLogo;
    public AudioClip lorlatixAudio;
    public GameObject unityLogo;
	public GameObject ftdLogo;
	public Animation ftdLogoAnimation;

	public UISprite backFader;
	public UICamera masterUICamera;
    public GameObject inputBlocker;
    #endregion

    public Material enemyFlashMaterial;

    /// <summary>
    /// Guard flag for SwitchResolutionNow. While it is true, further calls do nothing and are not
    /// queued.
    /// </summary>
    public bool switchingResolutions = false;

	public int oldResolution;

	/// <summary>
	/// The current resolution as "WxH" text, for example "1920x1080". It is updated by
	/// LoadResolutions, by the Big Picture setup in Start, and by SwitchResolutionNow.
	/// </summary>
	public string resolution;

	public GameObject controllerSwitcher;

    // UI !! --------------

    [InspectorNote("UI Stuff", "")]
    public bool noteUIStuff = true;
    public GameObject spinner;
    public Texture2D _cursor;
    /// <summary>
    /// Reference count for the loading spinner. Each ShowLoadingIcon(true) that gets past its guard
    /// adds one, and each ShowLoadingIcon(false) removes one.
    /// </summary>
    private int spinnerCount = 0;

	public GameObject pleaseWait;

    public GameObject ps4SelectMasterPanel;

	/// <summary>
	/// Built in Awake. Both settings objects register the same set of type converters, so data
	/// written with writerSettings passes through the same conversions when read back.
	/// </summary>
	JsonReaderSettings readerSettings;
	JsonWriterSettings writerSettings;

	public GameObject[] toRemoveAtMenu;


    [InspectorNote("Network UI", "")]
    public bool noteNetworkUI = true;
    public GameObject networkUI;
    public Transform networkUIroot;

    public GameObject networkMessageRoot;
    public UILabel networkMessageLabel;
    public UIWidget networkMessageBack;

    [InspectorNote("Dragon Loading UI", "")]
    public bool noteDragonArenaUI = true;
    public UIPanel loadingDragonPanel;
    public GameObject loadingDragonRoot;
    public GameObject loadingDragonNewMessage;
    public GameObject[] loadingDragonContinueButton;
    public UIWidget loadingDragonBack;

    public UILabel loadingDragonHealth;
    public UISlider loadingDragonHealthSlider;

    public UILabel loadingDragonScrolls;
    public UILabel loadingDragonRank;
    public UILabel loadingDragonKills;
    public UILabel loadingDragonNextReward;

    public UILabel loadingDragonHint;

    [InspectorNote("Map Loading UI", "")]
    public bool noteMapUI = true;
    public UIPanel loadingAdventurePanel;
    public GameObject loadingAdventureRoot;
    public UILabel loadingAdventureName;
    public UILabel loadingAdventureAuthor;
    public UILabel loadingAdventureDifficulty;
    public UILabel loadingAdventureDescription;
    public UILabel loadingAdventureHint;
    public GameObject[] loadingContinueButton;
    public UIDifficultyDisplay loadingDiffDisplay;

    public GameObject[] ugcBadge;

    public GameObject rewardsRoot;

    /// <summary>
    /// True while a loading screen is waiting for the player to continue. OpenContinueButton sets
    /// it. SetLoadingAdventure, CloseLoadingDragon and a non-silent CloseLoadingAdventure clear it.
    /// </summary>
    public bool waitForInput = false;

    [InspectorNote("Message UI", "")]
    public bool noteMessageUI = true;
    /// <summary>
    /// These arrays run in parallel and are indexed by the same message id. In split screen, id 1
    /// is placed on the right half of the screen and any other id on the left half.
    /// </summary>
    public Transform[] moveRoots;
    public GameObject allBackBlocker;
    public UISprite[] backFiller;
    public UISprite[] messageBack;
    public UISprite[] messageOutline;
    public UILabel[] messageLabel;
    public GameObject[] messageControllerPress;
    public GameObject[] messageKBPress;
    #region private globals
    /// <summary>
    /// Seconds left on the auto-close countdown. It is above zero only while CloseMessageTimer is
    /// counting down. Both panel ids share it, and they share messageTimer as well.
    /// </summary>
    private float panelTimer = 0f;
    private Coroutine messageTimer;
    #endregion



    #region Level Loading Stuff

    /// <summary>
    /// True while LoadLevelNow is between claiming the load and finishing it. A later call waits
    /// for it to become false before going ahead.
    /// </summary>
    private bool currentlyLoading = false;

    #endregion

    /// <summary>
    /// allowQuit lets OnApplicationQuit pass through without cancelling. allowQuitNoSave makes the
    /// quit skip all saving.
    /// </summary>
    private bool allowQuit = false;
    private bool allowQuitNoSave = false;
    /// <summary>
    /// Guard flag for SwitchFSNow. Calls made while a toggle is in progress are dropped.
    /// </summary>
    private bool switchingFS = false;
    private bool firstload = true;


    #region Player Selection

    /// <summary>
    /// All three access properties return fixed values: OK and true.
    /// </summary>
    public static OnlineAccessState canGoOnline
    {
        get
        {
            return OnlineAccessState.OK;
        }
    }

    public static bool canUGC
    {
        get
        {
            return true;
        }
    }

    public static bool canOnlinePlay
    {
        get
        {
            return true;
        }
    }

    public static string dataPath
    {
        get
        {
            return Application.persistentDataPath;
        }
    }

    /// <summary>
    /// Returns null when there is no master user or it has no characters. Otherwise it clamps the
    /// stored default index into range and writes the clamped value back before using it. For
    /// example, with 3 characters and a stored index of 5, the index becomes 2 and the last
    /// character is returned.
    /// </summary>
    public static Character theCharacter
    {
        get
        {
            if (UserManager.master != null && UserManager.master.characters != null && UserManager.master.characters.Count > 0)
            {
                UserManager.master.s.defaultCharacterID = Mathf.Clamp(UserManager.master.s.defaultCharacterID, 0, UserManager.master.characters.Count - 1);
                return UserManager.master.characters[UserManager.master.s.defaultCharacterID];
            }
            else
                return null;
        }
    }
    #endregion

    public List<string>         platformFriends         = new List<string>();


    #region Game Functions

    public Vector3 cachedPlayerSpawnPos = Vector3.zero;
    public Vector3 cachedPlayerSpawnPosOnline = Vector3.zero;


    #endregion

    #region Strings Filtering
    /// <summary>
    /// Filled on first use by LoadBadWords. BadWords entries are matched as substrings of each
    /// word. BadUserNames entries are matched as whole words in the paragraph checks and as
    /// prefixes or suffixes in the name checks.
    /// </summary>
    public static List<string> BadWords = new List<string>();
    public static List<string> BadUserNames = new List<string>();
    #endregion

    #region Resolution Switcher
    /// <summary>
    /// LoadResolutions fills supportedResolutions and supportedResolutionsStrings with the same
    /// entries in the same order, so an index means the same mode in both lists.
    /// </summary>
    public List<Resolution> supportedResolutions = new List<Resolution>();
	public List<string> supportedResolutionsStrings = new List<string>();
	#endregion

	#region Title Safe Area Stuff
	/// <summary>
	/// ResetTitleSafeAreas calls Start on each anchor listed here.
	/// </summary>
	public List<UITitleSafe> titleSafeAnchors = new List<UITitleSafe>();
	#endregion


	void Awake()
	{
		// WaitForSeconds runs on scaled time, so the startup coroutines below would never advance
		// if the time scale were still 0.
		Time.timeScale = 1f;

		inst = this;
		// LoadLevelNow runs as a coroutine on this object and yields across LoadLevelAsync. The
		// object must therefore survive the scene change for the load to finish.
		DontDestroyOnLoad(this);

		Application.backgroundLoadingPriority = ThreadPriority.High;
        uTools.logLevel = uTools.LogLevels.Errors;

		splitScreenChar.Clear();

		// Read the current level name to determine initial game state
		// If in the editor, change the state to Editor planning
		if (Application.loadedLevelName.Contains("est"))
			state = GameState.Editor;

		// NGUI colour codes in square brackets colour each part of the label. The {1:0.0} format
		// always prints the build number with one decimal place.
		versionLabel.text = string.Format("[ffffff]FIGHT THE DRAGON [ff0000]| [aaaaaa]VERSION [ffffff]{0} [ff0000]| [aaaaaa]BUILD [ffffff]{1:0.0}", releaseVersion, version);

		// The converters have to be registered before any JSON is read or written through these
		// settings.
		readerSettings = new JsonReaderSettings();
		readerSettings.AddTypeConverter(new IntKeyDictionaryConverter());
		readerSettings.AddTypeConverter(new ItemConverter());
		readerSettings.AddTypeConverter(new ItemListConverter());
		readerSettings.AddTypeConverter(new OUintConverter());
		readerSettings.AddTypeConverter(new OIntConverter());
		readerSettings.AddTypeConverter(new OIntConverterArray());

		writerSettings = new JsonWriterSettings();
		writerSettings.AddTypeConverter(new IntKeyDictionaryConverter());
        writerSettings.AddTypeConverter(new ItemListConverter());
		writerSettings.AddTypeConverter(new ItemConverter());
		writerSettings.AddTypeConverter(new OUintConverter());
		writerSettings.AddTypeConverter(new OIntConverter());
		writerSettings.AddTypeConverter(new OIntConverterArray());
    }

	/// <summary>
	/// Publishes the ramp texture to every shader as the global _LightTextureOverride. If no
	/// texture is assigned, nothing is set and an error is logged.
	/// </summary>
	public void SetOverrideLightingTexture()
	{
		if (lightTextureOverride != null)
			Shader.SetGlobalTexture("_LightTextureOverride", lightTextureOverride);
		else
			Debug.LogError("**** No texture for new light ramp!!!!!");
	}	

	IEnumerator Start()
	{
        // Scales the UI root before the first logo appears, so the logo shows at its final size.
        betterRoot.SetResolution();

        // TweenAlpha.Begin(target, duration, alpha) fades the logo up to fully opaque over one
        // second.
        TweenAlpha.Begin(sprocketLogo,  1f, 1f);

        yield return new WaitForSeconds(0.5f);

        // This only takes effect if input has already loaded. Otherwise ShowLoadingIcon returns
        // without counting, and the matching hide at the end of the first load just clamps the
        // count at 0.
        ShowLoadingIcon(true);

        SetOverrideLightingTexture();

        LoadResolutions();

        // Waits up to 5 seconds of scaled time for a plain web request. A timeout, a request
        // error, or a response body containing any of the three failure phrases each add one to
        // internetFailCount. Only a clean response resets the count to 0.
        float wtimer = 5f;

        using (WWW connection = new WWW("http://google.com")) 
		{
			while (wtimer > 0f && connection.isDone == false)
			{
				wtimer -= Time.deltaTime;
				yield return null;
			}

			if (connection.isDone == false)
			{
				++internetFailCount;
			}
			else if (connection.error != null)
			{
				++internetFailCount;
			}
            else if (connection.text.Contains("Not Found") || connection.text.Contains("FLYNN LIVES") || connection.text.Contains("Could not connect"))
            {
                ++internetFailCount;
            }
			else
			{
				internetFailCount = 0;
			}
		}

        // Gives Steam up to 3 seconds to initialise. If it does not, the error appears in message
        // panel 0 and this component is disabled. A disabled GM also makes OnApplicationQuit
        // return early, so no saving happens on quit.
        float timer = 3f;

        while (!SteamManager.Initialized && timer > 0f)
        {
            timer -= Time.deltaTime;
            yield return null;
        }

        if (!SteamManager.Initialized)
        {
            ShowMessage("ERROR: " + SteamManager.errorMessage, 0);
            this.enabled = false;
            yield break;
        }

        // The local user is keyed by the Steam user ID. Later steps wait for UserManager.master,
        // which depends on this call.
        UserManager.inst.CreateUser(SteamManager.steamUserID, true);

        // Only in Big Picture mode while windowed. The widest width up to 1920 and the tallest
        // height up to 1080 are picked separately from all modes, then applied in fullscreen. For
        // example, with modes 1280x720, 1920x1080 and 2560x1440, the result is 1920x1080.
        if (SteamManager.isBigPicture && !Screen.fullScreen)
        {
            int highestW = 0;
            int highestH = 0;

            var resolutions = Screen.resolutions;
            foreach (var res in resolutions)
            {
                if (highestW < res.width && res.width < 1921)
                    highestW = res.width;

                if (highestH < res.height && res.height < 1081)
                    highestH = res.height;
            }

            if (highestH > 0 && highestW > 0)
            {
                Screen.SetResolution(highestW, highestH, true);

                // Waits three frames after SetResolution so the new screen size has taken effect
                // before the title-safe anchors recalculate against it.
                yield return null;
                yield return null;
                yield return null;

                ResetTitleSafeAreas();

                resolution = string.Format("{0}x{1}", highestW, highestH);
            }
        }

        AchievementManager.Setup();

        // Logs each connected joystick with a 1-based number.
        if (IC.inst.GetNumberOfJoysticks() > 0)
        {
            for (int j = 0; j < IC.inst.GetNumberOfJoysticks(); j++)
            {
                uTools.Log(string.Format("{0} - {1}", j + 1, IC.inst.GetJoystickNames()[j]), Color.green);
            }
        }

        // There is no timeout here. Startup does not go past this point until the input controller
        // reports that it has loaded.
        while (!IC.inst.loaded)
            yield return null;

        // Clears both the current and the stored best-region codes, so the connection below
        // chooses its region again.
        PhotonHandler.BestRegionCodeCurrently = CloudRegionCode.none;
        PhotonHandler.BestRegionCodeInPreferences = CloudRegionCode.none;

        // Photon is attempted only when the internet probe succeeded. If the probe failed, or the
        // connect call returns false, the same offline path runs: no regions, a connect-failure
        // callback, and waitingForPing set to false.
        if (internetFailCount == 0)
        {
            float pingWaitTimer = 8f;
            bool photonConnecting = PhotonNetwork.ConnectToBestCloudServer(networkVersion);
            if (photonConnecting == false)
            {
                PhotonNetwork.networkingPeer.AvailableRegions = new List<Region>();
                NM.inst.OnFailedToConnectToPhoton(DisconnectCause.SecurityExceptionOnConnect);
                NM.inst.waitingForPing = false;
            }
            else
            {
                // The loop runs while the ping is pending and the 8 second timer remains.
                while ((NM.inst.waitingForPing) && (pingWaitTimer > 0f)) // WE GIVE THE GAME UP TO 8 SECONDS TO GET TO PHOTON!!!!
                {
                    pingWaitTimer -= Time.deltaTime;
                    yield return null;
                }
            }
        }
        else
        {
            PhotonNetwork.networkingPeer.AvailableRegions = new List<Region>();
            NM.inst.OnFailedToConnectToPhoton(DisconnectCause.SecurityExceptionOnConnect);
            NM.inst.waitingForPing = false;
        }


        // Both waits have no timeout. The start of the game needs the master user to exist and to
        // have finished loading.
        while (UserManager.master == null)
            yield return null;

        while (!UserManager.master.isLoaded)
            yield return null;

        uTools.Log (string.Format ("Game Version: {0} \nBuild Version: {1}\n" + 
                                   "Network Version: {2} \nCharacter Version: {3} \nMap Version: {4} \nDragon Version: {5}\n" +
                                    "Identifier: {6}" +
                                    "\nJoysticks: {7}" +
                                    "\nResolution: {8}x{9}",
                                    releaseVersion, version,
                                    networkVersion, cVersion, mVersion, dVersion, UserManager.master.identifier, 
                                    IC.inst.GetNumberOfJoysticks(),
                                    Screen.currentResolution.width, Screen.currentResolution.height));

        // The pattern removes every character outside printable ASCII, from space to tilde. For
        // example, the persona name "Zoë!" becomes "Zo!".
        string stripped = Regex.Replace(SteamFriends.GetPersonaName(), @"[^ -~]", string.Empty);
        UserManager.master.SetPlayerName(stripped);
        uTools.Log("Steam Alias: " + UserManager.master.s.playername, Color.white);


        // This is the last step of startup, reached only after every wait above has passed.
        CallToStartGame();
    }

    /// <summary>
    /// Advances only from the first setup scene. In any other scene nothing is loaded.
    /// </summary>
    private void CallToStartGame()
    {
        if (Application.loadedLevelName == "__Setup01")
            LoadLevel("__Setup02");
    }

    /// <summary>
    /// Destroys every non-null entry. Unity treats destroyed objects as null, so a later call skips
    /// them.
    /// </summary>
    public void ClearLogoItemsNow()
    {
        for (int i = 0; i < toRemoveAtMenu.Length; i++)
        {
            if (toRemoveAtMenu[i] != null)
            {
                Destroy(toRemoveAtMenu[i]);
            }
        }
    }

    /// <summary>
    /// Tears down the current session so a new master player can be chosen. The networked
    /// controllers are destroyed, the character list is emptied, and the master controller ID is
    /// released and reset to -1. The method must be called while masterID is still a valid index
    /// into availableIDs.
    /// </summary>
    public void ClearGameAskForNewMaster()
    {
        foreach (Character ch in theCharacters)
        {
            if (ch.controller != null)
                PhotonNetwork.Destroy(ch.controller.gameObject);
        }

        theCharacters.Clear();
        IC.inst.availableIDs[IC.inst.masterID] = true;
        IC.inst.masterID = -1;

        AdventureManager.inst.KillAllDataForReset();

        // Only one of MenuManager and LevelManager is disabled: the MenuManager if it exists,
        // otherwise the LevelManager.
        if (MenuManager.inst != null)
        {
            MenuManager.inst.enabled = false;
            MenuManager.inst.ready = false;
            MenuManager.inst.menuLoaded = false;
        }
        else if (LevelManager.inst != null)
        {
            LevelManager.inst.enabled = false;
        }

        if (DragonController.inst != null)
            DragonController.inst.enabled = false;


        // Setting logoCounter to 1 makes the load below play the logo fade, as happens during the
        // first boot.
        firstMenuSpawn = true;
        logoCounter = 1;

        LoadLevel("__Setup03");
    }

    /// <summary>
    /// The comparison is inclusive. Asking for level 10 returns true when some character is exactly
    /// level 10.
    /// </summary>
    public bool HasCharacterAboveLevel(int level)
    {
        for (int i = 0; i < UserManager.master.characters.Count; i++)
        {
            if (UserManager.master.characters[i].level >= level)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the character for a controller ID. For an ID of 0 or more, it first looks for a
    /// master character already bound to that controller. Failing that, it binds the first local
    /// character that has no controller, marks the ID as taken, and appends it to theCharacters. An
    /// ID of -1 produces a new non-local network clone. For other IDs, a new character is created
    /// only while the master has fewer than 2 characters; otherwise the method returns null.
    /// </summary>
    public Character GetNextPlayer (int cID)
	{
		if (cID > -1)
		{
			for (int i = 0; i < UserManager.master.characters.Count; i++)
			{
				if (UserManager.master.characters[i].controllerID == cID)
				{
					uTools.Log(string.Format("Found existing player ID {0} ... YAY!", cID), Color.green);
					// A character found by controller ID is added again only if it is missing,
					// since theCharacters is cleared before each scene load. Its index field is
					// left unchanged on this path.
					if (!theCharacters.Contains(UserManager.master.characters[i]))
						theCharacters.Add(UserManager.master.characters[i]);
					return UserManager.master.characters[i];
				}
			}

            for (int c = 0; c < UserManager.master.characters.Count; c++)
            {
                if (UserManager.master.characters[c].controllerID < 0 && UserManager.master.characters[c].isLocal)
                {
                    uTools.Log(string.Format("Character {0} is now on Controller ID {1}", UserManager.master.characters[c].name, cID), Color.green);
                    UserManager.master.characters[c].controllerID = cID;
                    IC.inst.availableIDs[cID] = false;
                    theCharacters.Add(UserManager.master.characters[c]);
                    UserManager.master.characters[c].index = theCharacters.IndexOf(UserManager.master.characters[c]);
                    return UserManager.master.characters[c];
                }
            }
		}
        if (cID == -1)
        {
            uTools.Log("NETWORK CLONE CHARACTER CREATED", Color.green);
            Character newNetworkChar = new Character();
            newNetworkChar.controllerID = cID;
            newNetworkChar.cameraID = 0;
            newNetworkChar.networkID = -1;
            newNetworkChar.isLocal = false;

            theCharacters.Add(newNetworkChar);
            newNetworkChar.index = theCharacters.IndexOf(newNetworkChar);
            return newNetworkChar;
        }
        else if (UserManager.master.characters.Count < 2)
        {
            Character newChar = new Character();

            // The new character is a FireLord unless some character in theCharacters is already a
            // FireLord, in which case it is a MoonMage.
            bool boy = true;
            for (int i = 0; i < theCharacters.Count; i++)
            {
                if (theCharacters[i].charClass == Classes.FireLord)
                    boy = false;
            }
            newChar.charClass = boy ? Classes.FireLord : Classes.MoonMage;

            newChar.controllerID = cID;
            theCharacters.Add(newChar);
            // A newly created character joins both the session list and the master user's saved
            // list.
            UserManager.master.characters.Add(newChar);
            newChar.index = theCharacters.IndexOf(newChar);
            IC.inst.availableIDs[cID] = false;
            Debug.Log(string.Format("New Character Created with ID {0} Input Method: {1}", newChar.controllerID, newChar.inputMode));
            return newChar;
        }
        return null;
	}

    /// <summary>
    /// Works like the first two steps of GetNextPlayer, but against the slave user's characters. It
    /// never creates a character and returns null when nothing matches, including for any negative
    /// ID.
    /// </summary>
    public Character GetNextPlayer_Slave (int cID)
    {
        if (cID > -1)
        {
            for (int i = 0; i < UserManager.slave.characters.Count; i++)
            {
                if (UserManager.slave.characters[i].controllerID == cID)
                {
                    uTools.Log(string.Format("Found existing PS4 Slave player ID {0} ... YAY!", cID), Color.green);
                    if (!theCharacters.Contains(UserManager.slave.characters[i]))
                        theCharacters.Add(UserManager.slave.characters[i]);
                    return UserManager.slave.characters[i];
                }
            }

            for (int c = 0; c < UserManager.slave.characters.Count; c++)
            {
                if (UserManager.slave.characters[c].controllerID < 0 && UserManager.slave.characters[c].isLocal)
                {
                    uTools.Log(string.Format("PS4 slave Character {0} is now on Controller ID {1}", UserManager.slave.characters[c].name, cID), Color.green);
                    UserManager.slave.characters[c].controllerID = cID;
                    IC.inst.availableIDs[cID] = false;
                    theCharacters.Add(UserManager.slave.characters[c]);
                    UserManager.slave.characters[c].index = theCharacters.IndexOf(UserManager.slave.characters[c]);
                    return UserManager.slave.characters[c];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Applies state to the controller of every character that has one. Characters without a
    /// controller are skipped.
    /// </summary>
    public void SetPlayersMenuState(int id, bool state)
    {
        for (int i = 0; i < theCharacters.Count; i++)
        {
            if (theCharacters[i] != null && theCharacters[i].controller != null)
            {
                theCharacters[i].controller.inMenu = state;
            }
        }
    }

    /// <summary>
    /// Returns true when no controlled character is in a menu, which includes the case of an empty
    /// list.
    /// </summary>
    public bool CheckPlayerMenuState()
    {
        bool b = true;

        for (int i = 0; i < theCharacters.Count; i++)
        {
            if (theCharacters[i] != null && theCharacters[i].controller != null)
            {
                if (theCharacters[i].controller.inMenu)
                    b = false;
            }
        }

        return b;
    }

    public void ShowPleaseWait (bool state)
    {
        pleaseWait.SetActive(state);
    }


	#region UI Controls
    /// <summary>
    /// The spinner stays visible while any show is still outstanding. For example, two loads show
    /// it and the count reaches 2; the first load finishing brings it to 1, and the spinner hides
    /// only when the second finishes. Shows made before input has loaded are ignored entirely.
    /// </summary>
    public void ShowLoadingIcon(bool show)
    {
        if (show)
        {
            if (IC.inst == null || !IC.inst.loaded)
                return;

            spinnerCount++;
            NGUITools.SetActive(spinner, true);
        }
        else
        {
            // The clamp keeps extra hide calls from driving the count below 0.
            spinnerCount = Mathf.Clamp(spinnerCount - 1, 0, 10000);
            if (spinnerCount == 0)
                NGUITools.SetActive(spinner, false);
        }
    }


	/// <summary>
	/// Runs the start function in all title safe documents to recalculate their title safe areas after a resolution change
	/// </summary>
	public void ResetTitleSafeAreas()
	{
		for (int h = 0; h < titleSafeAnchors.Count; h++)
		{
			titleSafeAnchors[h].Start();
		}
	}
    #endregion


    #region Network Client Message UI
    /// <summary>
    /// A timer of 0 leaves the message up until CloseNetworkMessage is called. Each call starts its
    /// own coroutine.
    /// </summary>
    public void ShowNetworkMessage(string message, float timer = 0f)
    {
        StartCoroutine(ShowNetworkMessageNow(message, timer));
    }

    IEnumerator ShowNetworkMessageNow(string message, float timer = 0f)
    {
        // The background is sized from the label's printed width: at least 300, otherwise the text
        // width plus 90. A 400-wide text gives a 490-wide background. The root is shown a frame
        // later.
        networkMessageLabel.text = string.Format("{0} ", message);
        networkMessageBack.width = Mathf.Max(300, (int)networkMessageLabel.printedSize.x + 90);
        networkMessageBack.MarkAsChanged();

        yield return null;

        networkMessageRoot.SetActive(true);

        if (timer > 0f)
        {
            yield return new WaitForSeconds(timer);
            CloseNetworkMessage();
        }
    }

    public void CloseNetworkMessage()
    {
        networkMessageRoot.SetActive(false);
    }
    #endregion


    #region Loading Screen UI
    /// <summary>
    /// Looks the adventure up by id in adventuresMap. An unknown id changes nothing. When the game
    /// is online and this client is the master client, it also requests the adventure for online
    /// play.
    /// </summary>
    public void SetLoadingAdventure(string id)
    {
        Adventure a = AdventureManager.inst.adventuresMap.Find(z => z.id == id);

        if (a != null)
        {
            SetLoadingAdventure(a);
            if (NM.inst.isOnlineGame && PhotonNetwork.isMasterClient)
            {
                AdventureManager.inst.GetAdventureForOnlinePlay(a);
            }
        }
    }

    /// <summary>
    /// Fills in and fades in the adventure loading screen. The panel starts at alpha 0 and tweens
    /// to 1 over 0.66 seconds. Both continue buttons stay hidden until OpenContinueButton.
    /// </summary>
    public void SetLoadingAdventure(Adventure a)
    {
        loadingAdventurePanel.alpha = 0;

        loadingAdventureRoot.SetActive(true);

        loadingDiffDisplay.Populate();

        loadingAdventureName.text = a.name;
        loadingAdventureAuthor.text = string.Format("by {0}", a.creator);

        if (!string.IsNullOrEmpty(a.description))
            loadingAdventureDescription.text = a.description.ToUpper();
        else
            loadingAdventureDescription.text = "NO DESCRIPTION YET...";

        // A non-negative value is cast to AdventureDifficulty and printed by its enum name. Any
        // negative value shows N/A.
        if (a.actualDiff > -1)
        {
            loadingAdventureDifficulty.text = string.Format("[aaaaaa]DIFFICULTY [ffffff]{0}", (AdventureDifficulty)a.actualDiff);
        }
        else
        {
            loadingAdventureDifficulty.text = "[aaaaaa]DIFFICULTY [ffffff]N/A";
        }


        NGUITools.SetActive(loadingContinueButton[0], false);
        NGUITools.SetActive(loadingContinueButton[1], false);

        loadingAdventureHint.text = HintManager.inst.GetHint(theCharacter);

        // The rewards banner shows only for an adventure on today's daily-reward list that the
        // master user has not yet played. Every other case sets the flag to false, and that
        // overwrites a.rewards on the adventure object.
        if (AdventureManager.inst.dailyRewardIDs.Contains(a.id))
        {
            if (!UserManager.master.s.playedDailies.Contains(a.id))
                a.rewards = true;
            else
                a.rewards = false;
        }
        else
        {
            a.rewards = false;
        }

        rewardsRoot.SetActive(a.rewards);

        // Badge 0 shows when the creator is neither the fixed creator id compared here nor the
        // local player. Badge 1 shows when the local player is the creator. Badge 2 shows only for
        // the two listed adventure ids.
        NGUITools.SetActive(ugcBadge[0], a.creatorid != "SOLLERIO" && a.creatorid != UserManager.master.identifier);
        NGUITools.SetActive(ugcBadge[1], a.creatorid == UserManager.master.identifier);
        NGUITools.SetActive(ugcBadge[2], a.id == "d7e455c85cdb6937-22f1d8965f3f5c08" || a.id == "7e61c7e9c4e49328-25ce3b17ce40c3e2");

        waitForInput = false;

        TweenAlpha.Begin(loadingAdventurePanel.cachedGameObject, 0.66f, 1f);

        // The loading screen replaces any network message that is still showing.
        CloseNetworkMessage();
    }

    public void SetLoadingAdventureName(string word)
    {
        loadingAdventureName.text = word;
    }

    public void SetLoadingAdventureCreator(string word)
    {
        loadingAdventureAuthor.text = string.Format("by {0}", word);
    }

    /// <summary>
    /// Follows the same rule as the description step in SetLoadingAdventure: upper-cased text, or a
    /// placeholder when the text is null or empty.
    /// </summary>
    public void SetLoadingAdventureDescription(string word)
    {
        if (!string.IsNullOrEmpty(word))
            loadingAdventureDescription.text = word.ToUpper();
        else
            loadingAdventureDescription.text = "NO DESCRIPTION YET...";
    }

    /// <summary>
    /// Health is shown against a fixed 1,000,000, and the slider is health divided by that value.
    /// For example, 250000 health sets the slider to 0.25. A rank of 0 or less shows N/A.
    /// </summary>
    public void SetLoadingDragon()
    {
        loadingDragonPanel.alpha = 0;

        NGUITools.SetActive(loadingDragonContinueButton[0], false);
        NGUITools.SetActive(loadingDragonContinueButton[1], false);

        loadingDragonHealth.text = string.Format("[999999]{0}[ffffff]/[999999]1000000", UserManager.master.dragon.health);
        loadingDragonHealthSlider.value = UserManager.master.dragon.health / 1000000f;

        loadingDragonScrolls.text = UserManager.master.s.dragonTickets.ToString();
        loadingDragonRank.text = UserManager.master.dragon.rank > 0 ? string.Format("[999999]#[ffffff]{0}", UserManager.master.dragon.rank) : "[999999]N/A";
        loadingDragonKills.text = UserManager.master.dragon.kills.ToString();

        // The next reward threshold is the rewardIntervals entry after the current interval,
        // clamped to the last entry. The label shows health minus that threshold. For example,
        // 600000 health with a next threshold of 500000 shows 100000.
        int currentInter = ItemProgressManager.inst.GetRewardInterval(UserManager.master.dragon.health);
        int nextInter = ItemProgressManager.inst.rewardIntervals[Mathf.Clamp(currentInter + 1, 0, ItemProgressManager.inst.rewardIntervals.Length - 1)];
        loadingDragonNextReward.text = string.Format("[999999]{0}", (UserManager.master.dragon.health - nextInter));

        NGUITools.SetActive(loadingDragonRoot, true);
        TweenAlpha.Begin(loadingDragonRoot, 0.66f, 1f);
    }

    /// <summary>
    /// Shows the continue prompt that matches the default character's input mode, for the adventure
    /// scene and the dragon-lair scene only. theCharacter must be non-null in those scenes. The
    /// sound plays in every scene.
    /// </summary>
    public void OpenContinueButton()
    {
        waitForInput = true;

        if (Application.loadedLevelName == "_Adventure")
        {
            loadingContinueButton[0].SetActive(theCharacter.inputMode == InputMode.Mouse);
            loadingContinueButton[1].SetActive(theCharacter.inputMode == InputMode.Controller);
        }
        else if (Application.loadedLevelName == "_DragonLair")
        {
            loadingDragonContinueButton[0].SetActive(theCharacter.inputMode == InputMode.Mouse);
            loadingDragonContinueButton[1].SetActive(theCharacter.inputMode == InputMode.Controller);

            // In the dragon lair, the loading background also fades out over half a second.
            TweenAlpha.Begin(loadingDragonBack.cachedGameObject, 0.5f, 0f);
        }

        SoundManager.inst.PlayMenuSFX(MenuSFX.StartAhhhShort);
    }

    /// <summary>
    /// Hides only the two adventure continue buttons. The dragon ones are not touched.
    /// </summary>
    public void CloseContinueButton()
    {
        loadingContinueButton[0].SetActive(false);
        loadingContinueButton[1].SetActive(false);
    }

    /// <summary>
    /// Starts the fade back from black at once. Passing silent keeps waitForInput as it was. The
    /// panel tweens out only if it is mostly visible (alpha above 0.5), and CloseLoadingUI is added
    /// as a one-shot finish callback that deactivates the root. Message panel 0 is closed as well.
    /// </summary>
    public void CloseLoadingAdventure(bool silent = false)
    {
        FadeToBlack(false, 0f);
        if (!silent)
            waitForInput = false;

        if (loadingAdventurePanel.alpha > 0.5f)
        {
            TweenAlpha tw = TweenAlpha.Begin(loadingAdventureRoot, 1f, 0f);
            EventDelegate.Add(tw.onFinished, CloseLoadingUI, true);
        }

        CloseMessage();
    }

    /// <summary>
    /// Performs the same fade and panel close as CloseLoadingAdventure, but leaves waitForInput and
    /// the message panel as they are.
    /// </summary>
    public void CLoseLoadingAdventureError()
    {
        FadeToBlack(false, 0f);

        if (loadingAdventurePanel.alpha > 0.5f)
        {
            TweenAlpha tw = TweenAlpha.Begin(loadingAdventureRoot, 1f, 0f);
            EventDelegate.Add(tw.onFinished, CloseLoadingUI, true);
        }
    }

    public void CloseLoadingUI()
    {
        loadingAdventureRoot.SetActive(false);
    }

    /// <summary>
    /// Clears waitForInput and tweens the dragon panel out if it is mostly visible. The dragon
    /// encounter starts whenever a DragonController exists, whatever the panel's alpha.
    /// </summary>
    public void CloseLoadingDragon()
    {
        waitForInput = false;

        if (loadingDragonPanel.alpha > 0.5f)
        {
            TweenAlpha tw = TweenAlpha.Begin(loadingDragonRoot, 1f, 0f);
            EventDelegate.Add(tw.onFinished, CloseLoadingDragonUI, true);
        }

        if (DragonController.inst != null)
            DragonController.inst.BeginDragonEncounter();

        CloseMessage();
    }

    public void CloseLoadingDragonUI()
    {
        loadingDragonRoot.SetActive(false);
    }

    public void FadeBackground(float time, float amount)
    {
        TweenAlpha.Begin(allBackBlocker, time, amount);
    }
    #endregion


    #region Message Panel
    /// <summary>
    /// id selects one of the parallel message panels. block switches the input blocker on or off to
    /// match. The layout is done a frame later in ShowMessageNow. A timer of 0 leaves the panel
    /// open until CloseMessage is called.
    /// </summary>
    public void ShowMessage(string message, int id = 0, float timer = 0f, bool block = false)
    {
        NGUITools.SetActive(inputBlocker, block);
        NGUITools.SetActive(backFiller[id].gameObject, false);

        StartCoroutine(ShowMessageNow(message, id, timer));
    }

    /// <summary>
    /// Any type value other than 0 or 1 shows neither prompt icon.
    /// </summary>
    public void ShowMessageExtra(string message, int id = 0, float timer = 0f, bool block = false, int type = 1) // 0 == CONTROLLER, 1 == KEYBOARD
    {
        NGUITools.SetActive(inputBlocker, block);
        NGUITools.SetActive(backFiller[id].gameObject, false);

        StartCoroutine(ShowMessageExtraNow(message, type, id, timer));
    }

    /// <summary>
    /// The text is set and the root activated before yielding, so the label's printed size is
    /// correct on the next frame. Width is at least 300, otherwise the text width plus 80, and
    /// height is the text height plus 40. For example, 250x30 text gives a 330x70 background.
    /// </summary>
    IEnumerator ShowMessageNow(string message, int id = 0, float timer = 0f)
    {
        messageLabel[id].text = message;

        if (!moveRoots[id].gameObject.activeSelf)
            moveRoots[id].gameObject.SetActive(true);

        yield return null;

        messageBack[id].width = Mathf.Max(300, (int)messageLabel[id].printedSize.x + 80);
        messageOutline[id].width = Mathf.Max(300, (int)messageLabel[id].printedSize.x + 80);
        messageBack[id].height = (int)messageLabel[id].printedSize.y + 40;
        messageOutline[id].height = (int)messageLabel[id].printedSize.y + 40;
        messageBack[id].MarkAsChanged();

        messageKBPress[id].SetActive(false);
        messageControllerPress[id].SetActive(false);

        // A new message replaces the running timer.
        if (panelTimer > 0f)
            StopCoroutine(messageTimer);

        // Stored in messageTimer so a later message or CloseMessage can stop it while panelTimer
        // is above zero.
        if (timer > 0f)
            messageTimer = StartCoroutine(CloseMessageTimer(timer, id));

        // With the campaign loader open, the panel sits lower, at y -180. In split screen, while
        // no loading panel is showing, id 1 moves a quarter-screen to the right and other ids a
        // quarter-screen to the left; on a 1920-wide screen that is x +480 or -480. In every other
        // case the panel sits at y -40.
        if (UICampaignLoader.inst != null && UICampaignLoader.inst.open)
        {
            moveRoots[id].localPosition = new Vector3(0, -180f, 0f);
        }
        else
        {
            if (CameraManager.inst != null && CameraManager.inst.isSplitscreen)
            {
                if (loadingAdventurePanel.alpha > 0.5f)
                    moveRoots[id].localPosition = new Vector3(0f, -40f, 0f);
                else
                    moveRoots[id].localPosition = new Vector3(id == 1 ? Screen.width / 4 : -Screen.width / 4, 0f, 0f);
            }
            else
                moveRoots[id].localPosition = new Vector3(0f, -40f, 0f);
        }
    }

    /// <summary>
    /// Repeats the steps of ShowMessageNow, but shows the keyboard or controller prompt that
    /// matches type.
    /// </summary>
    IEnumerator ShowMessageExtraNow(string message, int type, int id = 0, float timer = 0f)
    {
        messageLabel[id].text = message;

        if (!moveRoots[id].gameObject.activeSelf)
            moveRoots[id].gameObject.SetActive(true);

        yield return null;

        messageBack[id].width = Mathf.Max(300, (int)messageLabel[id].printedSize.x + 80);
        messageOutline[id].width = Mathf.Max(300, (int)messageLabel[id].printedSize.x + 80);
        messageBack[id].height = (int)messageLabel[id].printedSize.y + 40;
        messageOutline[id].height = (int)messageLabel[id].printedSize.y + 40;
        messageBack[id].MarkAsChanged();

        messageKBPress[id].SetActive(type == 1);
        messageControllerPress[id].SetActive(type == 0);

        if (panelTimer > 0f)
            StopCoroutine(messageTimer);

        if (timer > 0f)
            messageTimer = StartCoroutine(CloseMessageTimer(timer, id));

        if (UICampaignLoader.inst != null && UICampaignLoader.inst.open)
        {
            moveRoots[id].localPosition = new Vector3(0, -180f, 0f);
        }
        else
        {
            if (CameraManager.inst != null && CameraManager.inst.isSplitscreen)
            {
                if (loadingAdventurePanel.alpha > 0.5f)
                    moveRoots[id].localPosition = new Vector3(0f, -40f, 0f);
                else
                    moveRoots[id].localPosition = new Vector3(id == 1 ? Screen.width / 4 : -Screen.width / 4, 0f, 0f);
            }
            else
                moveRoots[id].localPosition = new Vector3(0f, -40f, 0f);
        }
    }

    /// <summary>
    /// The countdown is shared by all ids, so closing any panel stops whichever countdown is
    /// running. The black fader is cleared only when no level load is in progress, so a close
    /// during loading keeps the screen black.
    /// </summary>
    public void CloseMessage(int id = 0)
    {
        if (panelTimer > 0f)
            StopCoroutine(messageTimer);

        panelTimer = 0f;
        moveRoots[id].gameObject.SetActive(false);

        if (!currentlyLoading && backFader.cachedGameObject.activeSelf)
        {
            FadeToBlack(false);
        }

        if (inputBlocker.activeSelf)
            NGUITools.SetActive(inputBlocker, false);
    }

    /// <summary>
    /// Counts down with NGUI's unscaled RealTime.deltaTime, so the panel still closes while the
    /// time scale is 0. The input blocker is checked once more a frame after the close.
    /// </summary>
    IEnumerator CloseMessageTimer(float timer, int id)
    {
        if (timer > 0f)
            panelTimer = timer;

        while (panelTimer > 0)
        {
            panelTimer -= RealTime.deltaTime;
            yield return null;
        }

        CloseMessage(id);
        yield return null;

        if (inputBlocker.activeSelf)
            NGUITools.SetActive(inputBlocker, false);
    }
    #endregion


	#region Async Level Loading Functions

	/// <summary>
	/// Loads a level by name after cleaning up spawned objects and resetting GM variables
	/// </summary>
	public void LoadLevel(string levelName, float delay = 0f)
	{
        // Scaled waits inside LoadLevelNow would stall if the time scale were still 0, for example
        // after a pause.
        Time.timeScale = 1f;

        LevelTools.ClearClipboard();

		StartCoroutine(LoadLevelNow(levelName, delay));
	}

	IEnumerator LoadLevelNow(string levelName, float delay = 0f)
	{
        // Matched by the ShowLoadingIcon(false) at the end of this coroutine, so the spinner's
        // reference count balances.
        inst.ShowLoadingIcon(true);

        // These UI singletons are shut down before the optional delay, while the old scene's
        // objects still exist.
        if (UIDropInMessage.inst != null)
			UIDropInMessage.inst.TurnOff();

		if (MenuManager.inst != null && MenuManager.inst.mapSpinners != null)
		{
			MenuManager.inst.mapSpinners.Clear();
		}

		if (UICheckpoint.inst != null)
			UICheckpoint.inst.Shutdown();

		if (UIHintManager.inst != null)
			UIHintManager.inst.Shutdown();

		if (delay > 0f)
			yield return new WaitForSeconds(delay);


        NM.inst.inTransition = true;


        // A second load started during an active one waits here until the first finishes, then
        // holds currentlyLoading itself, so a third load waits for it in turn.
        if (!currentlyLoading)
            currentlyLoading = true;
        else
        {
            while (currentlyLoading)
                yield return null;
            currentlyLoading = true;
        }

        // The default character's networked controller is destroyed and the character removed from
        // the session before the scene changes. Enemies are removed only when this client is
        // authoritative, meaning offline mode or the master client of a room.
        if (UserManager.master != null)
        {
            if (theCharacter != null && theCharacter.controller != null)
            {
                PhotonNetwork.Destroy(theCharacter.controller.gameObject);
                theCharacter.controller = null;
                theCharacters.Remove(theCharacter);
            }

            if (EnemyManager.inst != null)
            {
                if (PhotonNetwork.offlineMode || (PhotonNetwork.room != null && PhotonNetwork.isMasterClient))
                {
                    uTools.Log("Removing Enemy Objects between loads", Color.white);
                    EnemyManager.inst.KillAllEnemiesNOW();
                }
            }
        }

        // Follows the normal boot sequence. The load at counter 0 closes the message. The load at
        // 1 plays the logo fade. Loads at 2 and 3 have no transition. From 4 onward, each load
        // fades to black first, and after the load (counter now above 4) fades back in.
        if (logoCounter == 0)
        {
            CloseMessage();
        }
        else if (logoCounter == 1)
        {
            yield return StartCoroutine(FadeLogo_FTD(true));
        }

        else if (logoCounter > 3)
        {
            yield return StartCoroutine(FadeToBlack_Now(true, 0f));

            // With no adventure queued, no network adventure and a target other than the menu, the
            // dragon lair shows its loading screen for 1.1 seconds. Any other level is treated as
            // the editor: the state becomes Editor, and local adventures and campaigns are loaded
            // if their lists are empty.
            if (string.IsNullOrEmpty(adventureToLoad) && levelName != "_Menu" && AdventureManager.inst.network_Adventure == null)
            {
                if (levelName == "_DragonLair")
                {
                    splitScreenChar.Clear();

                    SetLoadingDragon();

                    yield return new WaitForSeconds(1.1f);
                }
                else
                {
                    splitScreenChar.Clear();

                    ShowMessage("LOADING ADVENTURE CONSTRUCTION KIT");
                    state = GameState.Editor;

                    yield return new WaitForSeconds(0.1f);

                    AdventureManager.inst.adventureTools.isGrabbingInEditor = false;

                    if (AdventureManager.inst.adventuresLocal == null || AdventureManager.inst.adventuresLocal.Count == 0)
                        AdventureManager.inst.Load_InternalAdventures();

                    if (CampaignManager.inst.localCampaigns == null || CampaignManager.inst.localCampaigns.Count == 0)
                        CampaignManager.inst.LoadCampaigns_Local();

					AdventureManager.inst.adventureTools.GetAdventureStats();
                }
            }
            else if (levelName == "_Menu")
            {
            	ShowMessage("LOADING MENU");
                yield return new WaitForSeconds(0.1f);

                // Checked once per frame with no timeout. The menu load continues only when props,
                // enemies and items all report ready.
                bool isReady = false;

                while (!isReady)
                {
					yield return null;
					isReady = PropManager.inst.propsReady == true && EnemyManager.inst.enemiesReady == true && Item.itemsReady == true;
                }
            }
            else
            {
				ShowMessage("LOADING ADVENTURE");
                yield return new WaitForSeconds(0.1f);

                // Characters are saved before an adventure scene replaces the current one.
                UserManager.inst.SaveAllCharacters();
            }

            MeshBuilder.inst.ClearLevelData(true);
		}

        // Every scene switch starts with an empty session list, so characters must be acquired
        // again through GetNextPlayer after the load.
        theCharacters.Clear();

        System.GC.Collect();

        if (AdventureManager.inst != null && AdventureManager.inst.needsSaving)
        {
            // The flag is cleared before both saves are written.
            AdventureManager.inst.needsSaving = false;

            AdventureManager.inst.Save_InternalAdventures(AdventureType.Map);
            AdventureManager.inst.Save_InternalAdventures(AdventureType.Shipping);
        }

		// Yielding on the AsyncOperation resumes this coroutine once the new scene has loaded.
		AsyncOperation async = Application.LoadLevelAsync(levelName);
		yield return async;

		logoCounter++;

        if (logoCounter > 4)
		{
            CloseMessage();

            if (levelName == "_Menu" && MenuManager.inst != null)
            {
                // For the menu, the fade back in waits until MenuManager reports that the menu is
                // loaded.
                while (!MenuManager.inst.menuLoaded)
                    yield return null;
            }

            yield return StartCoroutine(FadeToBlack_Now(false));
        }

        inst.ShowLoadingIcon(false);
        // Releasing the flag lets the next LoadLevelNow that is waiting go ahead.
        currentlyLoading = false;
    }

    /// <summary>
    /// true fades to black and false fades back to clear. pause delays the start.
    /// </summary>
    public void FadeToBlack(bool state, float pause = 0f)
    {
        StartCoroutine(FadeToBlack_Now(state, pause));
    }

	/// <summary>
	/// Coroutine to fade the backFader in and out
	/// </summary>
	public IEnumerator FadeToBlack_Now(bool state, float pause = 0f)
	{
		if (state)
		{
			var col = backFader.color;
			// If the fader is already nearly black (alpha above 0.95), fading in is skipped, so
			// the screen does not flash clear and darken again.
			if (col.a > 0.95f)
			{
				yield break;
			}
		}

		if (pause > 0f)
			yield return new WaitForSeconds(pause);

		if (state)
		{
			var col = new Color(0f, 0f, 0f, 0f);
			backFader.color = col;
			NGUITools.SetActive(backFader.cachedGameObject, true);

			// Alpha changes by 3 per second of scaled time, so a full fade takes about a third of
			// a second. The loop moves only while the time scale is above zero.
			while (col.a < 1f)
			{
				col.a += Time.deltaTime * 3;
				backFader.color = col;
				yield return null;
			}

            backFader.color = new Color(0f, 0f, 0f, 1f);
		}
		else
		{
			// A fade-out always starts from fully black, whatever the current alpha, and
			// deactivates the fader when it ends.
			var col = new Color(0f, 0f, 0f, 1f);
			backFader.color = col;
			NGUITools.SetActive(backFader.cachedGameObject, true);

			while (col.a > 0f)
			{
				col.a -= Time.deltaTime * 3;
				backFader.color = col;
				yield return null;
			}

			backFader.color = new Color(0f, 0f, 0f, 0f);
			NGUITools.SetActive(backFader.cachedGameObject, false);
		}
	}

	public void FadeToBlackInOut(float duration, float waittime)
	{
		StartCoroutine(FadeToBlackInOut_Now(duration, waittime));
	}

	/// <summary>
	/// Starts from clear. The fader darkens after waittime and lightens again after a further
	/// duration. With duration 0.5 and waittime 1, it is black at 1.5 seconds and clear at 2.0
	/// seconds. The fader is left active at alpha 0.
	/// </summary>
	public IEnumerator FadeToBlackInOut_Now(float duration, float waittime)
	{
		backFader.color = new Color(0f, 0f, 0f, 0f);
		NGUITools.SetActive(backFader.cachedGameObject, true);

		yield return new WaitForSeconds(waittime);

		TweenAlpha.Begin(backFader.cachedGameObject, duration, 1f);

		yield return new WaitForSeconds(duration);

		TweenAlpha.Begin(backFader.cachedGameObject, duration, 0f);
	}

	public void FadeToBlackInOutMap(float duration, float waittime)
	{
		StartCoroutine(FadeToBlackInOutMap_Now(duration, waittime));
	}

	/// <summary>
	/// Darkens at once and holds black for waittime before lightening. With duration 0.5 and
	/// waittime 1, it is black at 0.5 seconds, starts clearing at 1.5 seconds, and is clear at 2.0
	/// seconds.
	/// </summary>
	public IEnumerator FadeToBlackInOutMap_Now(float duration, float waittime)
	{
		backFader.color = new Color(0f, 0f, 0f, 0f);
		NGUITools.SetActive(backFader.cachedGameObject, true);

		TweenAlpha.Begin(backFader.cachedGameObject, duration, 1f);

		yield return new WaitForSeconds(duration + waittime);

		TweenAlpha.Begin(backFader.cachedGameObject, duration, 0f);
	}

    /// <summary>
    /// true fades the first logo out over 1 second, shows the title logo after 1.5 seconds, then
    /// waits 1 more second, so LoadLevelNow is held for 2.5 seconds. false waits 1 second and then
    /// hides all four logos.
    /// </summary>
    public IEnumerator FadeLogo_FTD(bool state)
    {
        if (state)
        {
            TweenAlpha.Begin(sprocketLogo, 1f, 0f);

            yield return new WaitForSeconds(1.5f);

            NGUITools.SetActive(ftdLogo, true);

            yield return new WaitForSeconds(1f);
        }
        else
        {
            yield return new WaitForSeconds(1f);

            sprocketLogo.SetActive(false);
            lorlatixLogo.SetActive(false);
            unityLogo.SetActive(false);
            NGUITools.SetActive(ftdLogo, false);
        }
    }

	public void SeitchToNativeRes()
	{
		StartCoroutine(SwitchToNativeFS());
	}

    /// <summary>
    /// The single-frame waits let the screen change settle before UIRootBetter.inst rescales and
    /// the title-safe anchors recalculate.
    /// </summary>
    IEnumerator SwitchToNativeFS()
    {
        yield return null;

        UIRootBetter.inst.SetResolution();

        yield return null;

        ResetTitleSafeAreas();
    }
    #endregion


    #region Word Filtering
    /// <summary>
    /// Returns true if parameter is clean. Returns false if the paramter contains bad language or is invalid.
    /// </summary>
    public bool CheckParagraph (string word, int minChar = 2)
	{
		// The word lists are filled lazily on first use, here and in the other checks.
		if (BadWords.Count == 0)
			LoadBadWords();

		word = word.ToUpper();

		if (string.IsNullOrEmpty(word))
			return false;

        // Leading and trailing spaces are rejected here, where CheckParagraph_New trims them
        // instead.
        if (word.StartsWith(" ") || word.EndsWith(" "))
            return false;

		if (word.Length < minChar)
			return false;

		if (!IsASCII(word))
			return false;

		// Reserved words are rejected: anything containing USER, exactly TEST, or containing TEST
		// when shorter than 6 characters. So "TEST1" fails and "TESTER" passes.
		if (word.Contains("USER") || word == "TEST" || (word.Contains("TEST") && word.Length < 6))
			return false;

		if (word.Contains("|") || word.Contains("\"") || word.Contains("\\") || word.Contains("/") || word.Contains("*") || word.Contains("\u007F") || word.Contains("%"))
			return false;


        bool check = true;

		// Each space-separated word is first compared in full against BadUserNames and then
		// searched for each BadWords entry as a substring. Setting i and j to 100000 ends both
		// loops at the first hit. For example, "ARSE" alone fails the whole-word match, while
		// "ARSENAL" passes because that entry is not in BadWords.
		string[] words = word.Split(' ');
        string theStringToCheck = null;
        string badChunk = null;

        for (int i = 0; i < words.Length; i++)
        {
            theStringToCheck = words[i];

            for (int j = 0; j < BadUserNames.Count; j++)
            {
                badChunk = BadUserNames[j];

                if (theStringToCheck == badChunk)
                    check = false;

                if (!check)
                {
                    j = 100000;
                    i = 100000;
                }
            }

            if (check)
            {
                for (int j = 0; j < BadWords.Count; j++)
                {
                    badChunk = BadWords[j];

                    if (theStringToCheck.Contains(badChunk))
                        check = false;

                    if (!check)
                    {
                        j = 100000;
                        i = 100000;
                    }
                }
            }
        }

		return check;
	}

    /// <summary>
    /// Applies the same checks as CheckParagraph but returns the reason for a rejection. Input is
    /// trimmed first, so " HELLO " becomes "HELLO" and returns OK where CheckParagraph returns
    /// false. ignoreReserved skips the USER and TEST rule.
    /// </summary>
    public BadWordResult CheckParagraph_New(string word, int minChar = 2, bool ignoreReserved = false)
    {
        if (BadWords.Count == 0)
            LoadBadWords();

        word = word.ToUpper().Trim();

        if (string.IsNullOrEmpty(word))
            return BadWordResult.EMPTY;
        
        if (word.Length < minChar)
            return BadWordResult.SHORT;
        
        if (!IsASCII(word))
            return BadWordResult.NONASCII;

        if (!ignoreReserved)
        {
            if (word.Contains("USER") || word == "TEST" || (word.Contains("TEST") && word.Length < 6))
                return BadWordResult.RESERVED;
        }

        if (word.Contains("|") || word.Contains("\"") || word.Contains("\\") || word.Contains("\\\\") || word.Contains("/") || word.Contains("*") || word.Contains("\u007F") || word.Contains("%"))
            return BadWordResult.PUNCTUATION;

        bool check = true;

        string[] words = word.Split(' ');
        string theStringToCheck = null;
        string badChunk = null;

        for (int i = 0; i < words.Length; i++)
        {
            theStringToCheck = words[i];

            for (int j = 0; j < BadUserNames.Count; j++)
            {
                badChunk = BadUserNames[j];

                if (theStringToCheck == badChunk)
                    check = false;

                if (!check)
                {
                    j = 100000;
                    i = 100000;
                }
            }

            if (check)
            {
                for (int j = 0; j < BadWords.Count; j++)
                {
                    badChunk = BadWords[j];

                    if (theStringToCheck.Contains(badChunk))
                        check = false;

                    if (!check)
                    {
                        j = 100000;
                        i = 100000;
                    }
                }
            }
        }

        if (!check)
            return BadWordResult.BAD;

        return BadWordResult.OK;
    }

    /// <summary>
    /// For player names: at least 4 characters, no outer spaces, printable ASCII only, and more
    /// forbidden punctuation than the paragraph checks. The reserved-word and placeholder
    /// comparisons use the name as given, without upper-casing it.
    /// </summary>
    public bool CheckName(string word)
    {
        if (BadWords.Count == 0)
            LoadBadWords();

        if (word.Length < 4)
            return false;

        if (string.IsNullOrEmpty(word))
            return false;

        if (word.StartsWith(" ") || word.EndsWith(" "))
            return false;

        if (BadUserNames.Contains(word.ToUpper()))
            return false;

        if (!IsASCII(word))
            return false;

        if (word.Contains("ADVENTURE") || word.Contains("USER") || word == "TEST" || (word.Contains("TEST") && word.Length < 6))
            return false;

        if (word == "ENTER ADVENTURE NAME" || word == "ENTER CAMPAIGN NAME" || word == "ENTER YOUR NAME" || word == "ENTER NAME" || word == "ENTER ENEMY NAME" || word == "ENTER NPC NAME")
            return false;

        if (word.Contains("@") || word.Contains("|") || word.Contains(":") || word.Contains("'") || word.Contains(",") || 
            word.Contains("\"") || word.Contains("\\") || word.Contains("/") || word.Contains("*") || word.Contains("$") || 
            word.Contains("+") || word.Contains("\u007F") || word.Contains("%"))
            return false;

        bool b = true;

        // Any name that starts or ends with a BadUserNames entry fails, compared in upper case.
        // For example, "WANKERBOB" fails on its start and "BOBARSE" on its end, while "BOBARSEBOB"
        // passes this step.
        foreach (var bad in BadUserNames)
        {
            if (word.ToUpper().EndsWith(bad)) b = false;
            if (word.ToUpper().StartsWith(bad)) b = false;
        }

        return b;
    }

    /// <summary>
    /// Applies the same rules as CheckName, with a minimum of 3 characters and AUTHOR added to the
    /// reserved words.
    /// </summary>
    public bool CheckCharName(string word)
    {
        if (BadWords.Count == 0)
            LoadBadWords();

        if (word.Length < 3)
            return false;

        if (string.IsNullOrEmpty(word))
            return false;

        if (word.StartsWith(" ") || word.EndsWith(" "))
            return false;

        if (BadUserNames.Contains(word.ToUpper()))
            return false;

        if (!IsASCII(word))
            return false;

        if (word.Contains("ADVENTURE") || word.Contains("USER") || word.Contains("AUTHOR") || word == "TEST" || (word.Contains("TEST") && word.Length < 6))
            return false;

        if (word == "ENTER ADVENTURE NAME" || word == "ENTER CAMPAIGN NAME" || word == "ENTER YOUR NAME" || word == "ENTER NAME" || word == "ENTER ENEMY NAME" || word == "ENTER NPC NAME")
            return false;

        if (word.Contains("@") || word.Contains("|") || word.Contains(":") || word.Contains("'") || word.Contains(",") ||
            word.Contains("\"") || word.Contains("\\") || word.Contains("/") || word.Contains("*") || word.Contains("$") ||
            word.Contains("+") || word.Contains("\u007F") || word.Contains("%"))
            return false;

        bool b = true;

        foreach (var bad in BadUserNames)
        {
            if (word.ToUpper().EndsWith(bad)) b = false;
            if (word.ToUpper().StartsWith(bad)) b = false;
        }

        return b;
    }

	/// <summary>
	/// UTF-8 encodes only code points 0 to 127 as a single byte, so the byte count equals the
	/// character count only for pure ASCII. "café" is 5 bytes but 4 characters, so it returns
	/// false.
	/// </summary>
	public bool IsASCII (string value)
	{
        return System.Text.Encoding.UTF8.GetByteCount(value) == value.Length;
	}

	/// <summary>
	/// Both lists are cleared before they are filled, so calling this again replaces the entries
	/// instead of duplicating them.
	/// </summary>
	static void LoadBadWords ()
	{
        // Note! These are all upper-case!
        // The strings will also be converted to upper-case before filtering!
        BadWords.Clear();
        BadUserNames.Clear();

        BadWords.Add("CUNT");
        BadWords.Add("FUCK");
        BadWords.Add("SHIT");
        BadWords.Add("DICK");
        BadWords.Add("BITCH");
        BadWords.Add("COCK");
        BadWords.Add("C0CK");
        BadWords.Add("FUK");
        BadWords.Add("COK");
        BadWords.Add("WTF");
        BadWords.Add("FUQD");
        BadWords.Add("ASSHOLE");
        BadWords.Add("ARSEHOLE");
        BadWords.Add("NIGGER");
        BadWords.Add("FCKING");
        BadWords.Add("FRACKING");
        BadWords.Add("B!TCH");
        BadWords.Add("VAGINA");
        BadWords.Add("PENIS");
        BadWords.Add("PEN!S");
        BadWords.Add("D!CK");
        BadWords.Add("SH!T");
        BadWords.Add("BULLSH!T");
        BadWords.Add("BULLSHIT");
        BadWords.Add("D!CKHEAD");
        BadWords.Add("DICKHEAD");
    

        // Some entries, such as ARSE, appear only in this list, so they match only as whole words
        // or as the start or end of a name, never as a substring.
        BadUserNames.Add("CUNT");
        BadUserNames.Add("FUCK");
        BadUserNames.Add("SHIT");
        BadUserNames.Add("SH!T");
        BadUserNames.Add("ARSE");
        BadUserNames.Add("DICK");
        BadUserNames.Add("D!CK");
        BadUserNames.Add("PENIS");
        BadUserNames.Add("PEN!S");
        BadUserNames.Add("VAGINA");
        BadUserNames.Add("B!TCH");

        BadUserNames.Add("ANONYMOUS");
        BadUserNames.Add("BITCH");
        BadUserNames.Add("COCK");
        BadUserNames.Add("C0CK");
        BadUserNames.Add("BULLSHIT");
        BadUserNames.Add("BULLSH!T");
        BadUserNames.Add("DICKHEAD");
        BadUserNames.Add("D!CKHEAD");
        BadUserNames.Add("BUTTHOLE");

        BadUserNames.Add("WANKER");
        BadUserNames.Add("WTF?");
        BadUserNames.Add("WTF");

        BadUserNames.Add("ASSHOLE");
        BadUserNames.Add("ARSEHOLE");
        BadUserNames.Add("FUQD");
        BadUserNames.Add("RAPE");
        BadUserNames.Add("VIRGIN");
        BadUserNames.Add("NIGGER");
        BadUserNames.Add("FCKING");
        BadUserNames.Add("FRACKING");
    }
    #endregion

    #region Quit Confirmation
    /// <summary>
    /// When this component is disabled (for example after a Steam failure in Start) or input has
    /// not loaded, the quit goes ahead without saving. Otherwise the first quit is cancelled, all
    /// user, adventure and campaign data is saved, Steam is shut down, and DelayQuit quits for
    /// real. That second pass finds allowQuit set and lets the application close.
    /// </summary>
    public void OnApplicationQuit ()
	{
		if (enabled == false)
			return;

        if (IC.inst.loaded == false)
            return;

        isQuitting = true;

		NGUITools.SetActive(quitMessage, true);
		// Stops every coroutine on this object, including any scene load, fade or message timer
		// still running.
		StopAllCoroutines();

		NM.inst.blockCallbacks = true;

        // The no-save path sets allowQuit first, so the check below skips cancelling and saving.
        if (allowQuitNoSave == true)
        {
            allowQuit = true;
            Application.Quit();
        }

		if (!allowQuit)
		{
			Application.CancelQuit();
			UserManager.inst.SaveAllUserData(false);

			// Map, shipping and ratings data are always written. Local adventures and each
			// campaign list are written only when they hold entries.
			if (AdventureManager.inst != null)
			{
				if (AdventureManager.inst.adventuresLocal.Count > 0)
					AdventureManager.inst.Save_InternalAdventures(AdventureType.Local);

				AdventureManager.inst.Save_InternalAdventures(AdventureType.Map);
				AdventureManager.inst.Save_InternalAdventures(AdventureType.Shipping);
				AdventureManager.inst.adventureTools.Save_Ratings();

				if (isCommunity)
					AdventureManager.inst.adventureTools.Save_Moderation();
			}

			if (CampaignManager.inst != null)
			{
				if (CampaignManager.inst.localCampaigns.Count > 0)
					CampaignManager.inst.SaveCampaigns_Local();

				if (CampaignManager.inst.onlineCampaigns.Count > 0)
					CampaignManager.inst.SaveCampaigns_Online();

				if (CampaignManager.inst.deletedCampaigns.Count > 0)
					CampaignManager.inst.SaveCampaigns_Deleted();

				if (CampaignManager.inst.progress.Count > 0)
					CampaignManager.inst.SaveCampaigns_Progress();
			}

            // Steam is shut down only after everything above has been saved.
            SteamManager.inst.Shutdown();

            if (SteamManager.Initialized)
            {
                Steamworks.SteamAPI.Shutdown();
            }

			StartCoroutine(DelayQuit());
		}
	}

	/// <summary>
	/// allowQuit is set before the one-second wait, so the Application.Quit below re-enters
	/// OnApplicationQuit and passes through without cancelling.
	/// </summary>
	IEnumerator DelayQuit()
	{
		allowQuit = true;
		yield return new WaitForSeconds(1f);
		Application.Quit();
	}
	#endregion


	#region Resolution Switcher
	/// <summary>
	/// Keeps only modes at least 1024 wide and 720 tall. For example, 800x600 is dropped and
	/// 1280x720 is kept. It also records the current window size as the resolution text. Each call
	/// appends to both lists.
	/// </summary>
	void LoadResolutions ()
	{
		Resolution[] resolutions = Screen.resolutions;
		foreach (Resolution res in resolutions)
		{
			if (res.width >= 1024 && res.height >= 720)
				supportedResolutions.Add(res);

		}

		Debug.Log(string.Format("Resolutions: {0}", supportedResolutions.Count));

		for (int i = 0; i < supportedResolutions.Count; i++)
		{
			supportedResolutionsStrings.Add(string.Format("{0}x{1}", supportedResolutions[i].width, supportedResolutions[i].height));
		}

		resolution = string.Format("{0}x{1}", Screen.width, Screen.height);
	}

	/// <summary>
	/// When toggleFS is true, the new size is applied together with the opposite of the current
	/// fullscreen setting.
	/// </summary>
	public void SwitchResolution(Vector2 res, bool toggleFS)
	{
		StartCoroutine(SwitchResolutionNow(res, toggleFS));
	}

	public void SwitchFS()
	{
		StartCoroutine(SwitchFSNow());
	}

	/// <summary>
	/// Flips fullscreen and stores the new mode in the preference key a frame later. It then
	/// rescales every UIRootBetter and recalculates the title-safe anchors, waiting a frame between
	/// steps.
	/// </summary>
	IEnumerator SwitchFSNow()
	{
        if (!switchingFS)
        {
            switchingFS = true;

            Screen.fullScreen = !Screen.fullScreen;

            yield return null;

            PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", Screen.fullScreen ? 1 : 0);

            yield return null;

            for (int i = 0; i < UIRootBetter.instances.Count; i++)
            {
                UIRootBetter.instances[i].SetResolution();
            }

            yield return null;

            ResetTitleSafeAreas();

            switchingFS = false;
        }
	}

    /// <summary>
    /// The preferences and the resolution text store the screen size reported a frame after the
    /// change, which can differ from the requested res.
    /// </summary>
    IEnumerator SwitchResolutionNow(Vector2 res, bool toggleFS)
	{
        if (!switchingResolutions)
        {
            switchingResolutions = true;

            if (toggleFS)
            {
                Screen.SetResolution((int)res.x, (int)res.y, !Screen.fullScreen);
            }
            else
            {
                Screen.SetResolution((int)res.x, (int)res.y, Screen.fullScreen);
            }

            yield return null;

            PlayerPrefs.SetInt("Screenmanager Resolution Width", Screen.width);
            PlayerPrefs.SetInt("Screenmanager Resolution Height", Screen.height);

            resolution = string.Format("{0}x{1}", Screen.width, Screen.height);

            yield return null;

            for (int i = 0; i < UIRootBetter.instances.Count; i++)
            {
                UIRootBetter.instances[i].SetResolution();
            }

            yield return null;

            ResetTitleSafeAreas();

            switchingResolutions = false;
        }
    }
    #endregion


    #region Global Option Access
	/// <summary>
	/// Reads the scroll axis and flips its sign when the master user has invert-scroll on. There is
	/// no null check here, so UserManager.master must exist before this is called.
	/// </summary>
	public static float GetMouseWheel ()
	{
		float wf = Input.GetAxis("Mouse ScrollWheel");

		if (UserManager.master.s.invertScroll == true)
		{
			wf = -wf;
		}

		return wf;
	}

	/// <summary>
	/// With no master user loaded, sound effects count as enabled. Otherwise they are enabled only
	/// while the sound volume is above 0.
	/// </summary>
	public static bool CanSFX ()
	{
        if (UserManager.master == null)
            return true;
        else
            return UserManager.master.s.volumeSound > 0.0F;
	}

	/// <summary>
	/// Falls back to full volume (1) when no master user is loaded.
	/// </summary>
	public static float GetSoundVolume ()
	{
        if (UserManager.master == null)
            return 1f;
        else
		    return UserManager.master.s.volumeSound;
	}
	#endregion


	#region Adventure Reset Button

	/// <summary>
	/// Sends the user's identifier as the "userid" form field to the reset endpoint.
	/// AdventureReset_Complete receives the response text and a success flag.
	/// </summary>
	public void ResetAdventures()
	{
		WWWForm w = new WWWForm();
		w.AddField("userid", UserManager.master.identifier);
		CoroutineHandler.DataConnection(w, "http://game-api.example/api/adventure_reset.php", AdventureReset_Complete);
	}

	/// <summary>
	/// On failure an extra error line is logged. The response text is logged in both cases.
	/// </summary>
	public void AdventureReset_Complete (string data, bool success)
	{
		if (!success)
			uTools.Log ("FAILED TO RESET ADVENTURES: " + data, Color.red);

		uTools.Log ("RESET: " + data, Color.red);
	}



	#endregion

}
