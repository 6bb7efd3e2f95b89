/*
 * Runs the game's GM on the scene that GameHost.Scene.Build creates, with frames advanced through
 * Engine.Frame and Engine.RunUntil. Build resets GM's statics, PhotonNetwork and uTools and sets
 * the Steam and data-path environment variables; each test then checks GM's UI objects, saved
 * files or room properties. A static HttpListener on loopback, made the default proxy, answers the
 * game's web requests, and the reset endpoint's status and reply come from static fields the tests
 * set. Test parallelization is off for the assembly because the tests share these statics, the
 * environment, Console.Out and the one listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What the game does, run on the scene GameHost builds, with frames run by the engine stand-in.
public class GameTests
{
    /// <summary>
    /// The data folder of the current test, set by Build and read back to check saved files.
    /// </summary>
    static string data;
    /// <summary>
    /// The listener thread writes lastRequest and reads resetReply, so a test can wait until
    /// lastRequest is not empty to know a reset arrived.
    /// </summary>
    static string lastRequest = string.Empty, resetReply = "reset ok";
    static int resetStatus = 200;

    // A stand-in web server on this machine, made the proxy of the game's fixed addresses. Mono reads http_proxy
    // once per process, maybe before this runs, so the default proxy is set itself rather than the variable.
    static GameTests()
    {
        // Port 0 makes the system pick an unused port; the listener only finds the number and is
        // stopped so HttpListener can take it.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        HttpListener web = new HttpListener();
        // "*" accepts any host name: the proxied requests still carry the game's own host, not
        // 127.0.0.1.
        web.Prefixes.Add("http://*:" + port + "/");
        web.Start();
        new Thread(() =>
        {
            while (true)
            {
                // Requests are handled one at a time on this single thread.
                HttpListenerContext c = web.GetContext();
                string body = new StreamReader(c.Request.InputStream).ReadToEnd();
                // Only requests whose path ends in adventure_reset.php record their body and get
                // resetStatus and resetReply. Every other request gets 200 and a small HTML page.
                bool reset = c.Request.Url.AbsolutePath.EndsWith("adventure_reset.php");
                if (reset)
                    lastRequest = body;
                c.Response.StatusCode = reset ? resetStatus : 200;
                byte[] reply = Encoding.UTF8.GetBytes(reset ? resetReply : "<html>hello</html>");
                c.Response.OutputStream.Write(reply, 0, reply.Length);
                c.Response.Close();
            }
        }) { IsBackground = true }.Start();
        // The second argument is bypassOnLocal, so local addresses skip the proxy and only the
        // game's outside hosts reach this listener.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port, true);
    }

    static GM Build(string userID)
    {
        // A fresh folder per Build, so saved users and adventures from one test cannot show up in
        // another.
        data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
        Environment.SetEnvironmentVariable("STEAM_USER_ID", userID);
        // Contains non-ASCII letters. The startup test expects "Zo ngstrm", so ë, Å and ö are
        // dropped and the space is kept.
        Environment.SetEnvironmentVariable("STEAM_PERSONA_NAME", "Zoë Ångström");
        // These statics outlive each test, so they are reset before every new scene is built.
        GM.theCharacters.Clear();
        GM.internetFailCount = 0;
        GM.isQuitting = false;
        PhotonNetwork.room = null;
        PhotonNetwork.isMasterClient = PhotonNetwork.offlineMode = false;
        uTools.logLevel = uTools.LogLevels.Errors;
        return GameHost.Scene.Build();
    }

    // The game as a player starts it: signed in, run until GM has loaded __Setup02.
    static GM Started()
    {
        GM gm = Build("76561197960287930");
        // RunUntil gives false when its limit passes, which is why each call sits in Assert.True.
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "__Setup02", 30f));
        return gm;
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
            Engine.Frame();
    }

    static string Console(Action a)
    {
        TextWriter old = System.Console.Out;
        StringWriter w = new StringWriter();
        // Console.Out is global, so the old writer is put back in finally even when the action
        // throws.
        System.Console.SetOut(w);
        try
        {
            a();
        }
        finally
        {
            System.Console.SetOut(old);
        }
        return w.ToString();
    }

    [Fact]
    public void StartupReachesSetup02WithTheAsciiPersonaName()
    {
        string log = Console(() => Started());
        Assert.Contains("Game Version: 1.1.6", log);
        Assert.Contains("Steam Alias: Zo ngstrm", log);
        Assert.Equal("76561197960287930", UserManager.master.identifier);
        Assert.True(PhotonNetwork.offlineMode);
        Assert.Equal(0, GM.internetFailCount);
    }

    [Fact]
    public void StartupWithoutSteamShowsTheErrorAndStops()
    {
        // A null Steam id makes GM show the Steam error, disable itself and stay on __Setup01 with
        // no master user.
        GM gm = Build(null);
        Assert.True(Engine.RunUntil(() => !gm.enabled, 30f));
        Frames(3);
        Assert.Contains("ERROR: STEAM", gm.messageLabel[0].text);
        Assert.True(gm.moveRoots[0].gameObject.activeInHierarchy);
        Assert.Null(UserManager.master);
        Assert.Equal("__Setup01", Application.loadedLevelName);
    }

    [Fact]
    public void QuitSavesTheUserThenQuits()
    {
        GM gm = Started();
        UserManager.master.s.dragonTickets = 7;
        Application.Quit();
        // Quit does not end the game at once: GM first shows quitMessage, saves the user and the
        // adventure map, and ends the game within the next few seconds.
        Assert.False(Engine.hasQuit);
        Assert.True(gm.quitMessage.activeSelf);
        Assert.True(Engine.RunUntil(() => Engine.hasQuit, 5f));
        Assert.Contains("<dragonTickets>7</dragonTickets>", File.ReadAllText(Path.Combine(data, "users", "76561197960287930.xml")));
        Assert.True(File.Exists(Path.Combine(data, "adventures_map.xml")));
    }

    [Fact]
    public void ControllersGetCharactersUpToTwoAndANewMasterClearsThem()
    {
        GM gm = Started();
        // Controllers 0 and 1 get FireLord and MoonMage, and ID 1 is then taken. Asking again for
        // controller 0 returns the same character.
        Character first = gm.GetNextPlayer(0);
        Character second = gm.GetNextPlayer(1);
        Assert.Equal(Classes.FireLord, first.charClass);
        Assert.Equal(Classes.MoonMage, second.charClass);
        Assert.False(IC.inst.availableIDs[1]);
        Assert.Same(first, gm.GetNextPlayer(0));
        // Controllers 2 and -2 get null, but -1 gives a non-local clone that is not added to the
        // master's two characters.
        Assert.Null(gm.GetNextPlayer(2));
        Assert.Null(gm.GetNextPlayer(-2));
        Character clone = gm.GetNextPlayer(-1);
        Assert.False(clone.isLocal);
        Assert.Equal(2, UserManager.master.characters.Count);
        Assert.Same(first, GM.theCharacter);
        Assert.True(gm.HasCharacterAboveLevel(1));
        Assert.False(gm.HasCharacterAboveLevel(2));

        UserManager.slave = new User();
        Character guest = new Character();
        UserManager.slave.characters.Add(guest);
        Assert.Same(guest, gm.GetNextPlayer_Slave(3));
        Assert.Equal(3, guest.controllerID);
        // The guest user has one character, so a second controller gets null.
        Assert.Null(gm.GetNextPlayer_Slave(4));

        AdventureManager.inst.adventuresMap.Add(new Adventure { id = "a" });
        // Clears the characters, sets the master id to -1, frees ID 0, empties the adventure map
        // and then loads __Setup03.
        gm.ClearGameAskForNewMaster();
        Assert.Empty(GM.theCharacters);
        Assert.Equal(-1, IC.inst.masterID);
        Assert.True(IC.inst.availableIDs[0]);
        Assert.Empty(AdventureManager.inst.adventuresMap);
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "__Setup03", 10f));
        Assert.True(gm.ftdLogo.activeSelf);
    }

    [Fact]
    public void PlayersMenuStateCoversEveryController()
    {
        GM gm = Started();
        gm.GetNextPlayer(0).controller = new GameObject("p1").AddComponent<PlayerController>();
        gm.GetNextPlayer(1).controller = new GameObject("p2").AddComponent<PlayerController>();
        // A null entry in theCharacters must not break the menu-state check.
        GM.theCharacters.Add(null);
        Assert.True(gm.CheckPlayerMenuState());
        gm.SetPlayersMenuState(1, true);
        Assert.False(gm.CheckPlayerMenuState());
        GM.theCharacters[0].controller.inMenu = false;
        Assert.False(gm.CheckPlayerMenuState());
        gm.SetPlayersMenuState(0, false);
        Assert.True(gm.CheckPlayerMenuState());
    }

    [Fact]
    public void SpinnerCountsShowsAndPleaseWaitToggles()
    {
        GM gm = Started();
        // Trace of the counter: a hide at 0 leaves it at 0, two shows bring it to 2, and one hide
        // leaves 1, so the spinner is still shown. One more hide reaches 0 and hides it.
        gm.ShowLoadingIcon(false);
        gm.ShowLoadingIcon(true);
        gm.ShowLoadingIcon(true);
        gm.ShowLoadingIcon(false);
        Assert.True(gm.spinner.activeSelf);
        gm.ShowLoadingIcon(false);
        Assert.False(gm.spinner.activeSelf);
        // While IC is not loaded, a show request leaves the spinner hidden.
        IC.inst.loaded = false;
        gm.ShowLoadingIcon(true);
        Assert.False(gm.spinner.activeSelf);
        gm.ShowPleaseWait(true);
        Assert.True(gm.pleaseWait.activeSelf);
        gm.ShowPleaseWait(false);
        Assert.False(gm.pleaseWait.activeSelf);
    }

    [Fact]
    public void NetworkMessageIsSizedToItsTextAndClosesOnItsTimer()
    {
        GM gm = Started();
        gm.ShowNetworkMessage(new string('W', 60), 0.3f);
        // The message appears only on the next frame; its back is then as wide as the printed text
        // plus 90.
        Assert.False(gm.networkMessageRoot.activeSelf);
        Frames(1);
        Assert.True(gm.networkMessageRoot.activeSelf);
        Assert.Equal((int)gm.networkMessageLabel.printedSize.x + 90, gm.networkMessageBack.width);
        Assert.True(Engine.RunUntil(() => !gm.networkMessageRoot.activeSelf, 2f));
        gm.ShowNetworkMessage("HI");
        Frames(2);
        // For the short text the back is 300 wide, not its printed width plus 90.
        Assert.Equal(300, gm.networkMessageBack.width);
        gm.CloseNetworkMessage();
        Assert.False(gm.networkMessageRoot.activeSelf);
    }

    [Fact]
    public void AdventureLoadingScreenShowsTheAdventureAndCloses()
    {
        GM gm = Started();
        gm.GetNextPlayer(0).inputMode = InputMode.Controller;
        Adventure a = new Adventure { id = "a1", name = "THE CAVE", creator = "ME", creatorid = UserManager.master.identifier, description = "dark", actualDiff = 2 };
        AdventureManager.inst.adventuresMap.Add(a);
        AdventureManager.inst.dailyRewardIDs.Add("a1");
        // An unknown adventure id leaves the loading screen closed.
        gm.SetLoadingAdventure("nope");
        Assert.False(gm.loadingAdventureRoot.activeSelf);

        gm.SetLoadingAdventure("a1");
        Assert.True(gm.loadingAdventureRoot.activeSelf);
        Assert.Equal("THE CAVE", gm.loadingAdventureName.text);
        Assert.Equal("by ME", gm.loadingAdventureAuthor.text);
        Assert.Equal("DARK", gm.loadingAdventureDescription.text);
        // A description is shown in capitals. actualDiff 2 reads HARD, and the adventure below,
        // with actualDiff left unset, reads N/A.
        Assert.Equal("[aaaaaa]DIFFICULTY [ffffff]HARD", gm.loadingAdventureDifficulty.text);
        Assert.False(string.IsNullOrEmpty(gm.loadingAdventureHint.text));
        // a1 is in dailyRewardIDs, so its rewards panel shows.
        Assert.True(a.rewards && gm.rewardsRoot.activeSelf);
        // Badge 1 shows for an adventure by the master user and badge 0 for one by someone else,
        // as the second adventure below checks.
        Assert.True(gm.ugcBadge[1].activeSelf);
        Assert.False(gm.ugcBadge[0].activeSelf);
        Assert.True(Engine.RunUntil(() => gm.loadingAdventurePanel.alpha >= 1f, 2f));

        UserManager.master.s.playedDailies.Add("a1");
        gm.SetLoadingAdventure(new Adventure { id = "a2", creatorid = "other", description = "" });
        Assert.False(gm.rewardsRoot.activeSelf);
        Assert.True(gm.ugcBadge[0].activeSelf);
        Assert.Equal("[aaaaaa]DIFFICULTY [ffffff]N/A", gm.loadingAdventureDifficulty.text);
        gm.SetLoadingAdventureName("X");
        gm.SetLoadingAdventureCreator("Y");
        // A null description shows "NO DESCRIPTION YET...".
        gm.SetLoadingAdventureDescription(null);
        Assert.Equal("X|by Y|NO DESCRIPTION YET...", gm.loadingAdventureName.text + "|" + gm.loadingAdventureAuthor.text + "|" + gm.loadingAdventureDescription.text);

        Application.loadedLevelName = "_Adventure";
        gm.OpenContinueButton();
        // With controller input, the continue button at index 1 shows and the one at index 0 stays
        // hidden; the start sound is played.
        Assert.True(gm.waitForInput && gm.loadingContinueButton[1].activeSelf && !gm.loadingContinueButton[0].activeSelf);
        Assert.Equal(MenuSFX.StartAhhhShort, SoundManager.inst.lastPlayed);
        gm.CloseContinueButton();
        Assert.False(gm.loadingContinueButton[1].activeSelf);
        Assert.True(Engine.RunUntil(() => gm.loadingAdventurePanel.alpha >= 1f, 2f));
        gm.CloseLoadingAdventure();
        Assert.False(gm.waitForInput);
        Assert.True(Engine.RunUntil(() => !gm.loadingAdventureRoot.activeSelf, 3f));
    }

    [Fact]
    public void OnlineMasterHandsTheAdventureToTheRoom()
    {
        GM gm = Started();
        AdventureManager.inst.adventuresMap.Add(new Adventure { id = "a1", creatorid = "x" });
        // As online master, opening the loading screen also stores the adventure for the network
        // and writes its id to the room's "ADV" property.
        NM.inst.isOnlineGame = PhotonNetwork.isMasterClient = true;
        PhotonNetwork.room = new Room("r");
        gm.SetLoadingAdventure("a1");
        Assert.Equal("a1", AdventureManager.inst.network_Adventure.id);
        Assert.Equal("a1", PhotonNetwork.room.customProperties["ADV"]);
    }

    [Fact]
    public void DragonLoadingScreenShowsTheDragonAndStartsTheEncounter()
    {
        GM gm = Started();
        gm.GetNextPlayer(0);
        UserManager.master.dragon.health = 600000;
        UserManager.master.dragon.rank = 3;
        gm.SetLoadingDragon();
        Assert.True(gm.loadingDragonRoot.activeSelf);
        // Health 600000 of 1000000 gives slider value 0.6. The rank and the next reward of 100000
        // are shown with colour tags.
        Assert.Equal("[999999]600000[ffffff]/[999999]1000000", gm.loadingDragonHealth.text);
        Assert.Equal(0.6f, gm.loadingDragonHealthSlider.value, 3);
        Assert.Equal("[999999]#[ffffff]3", gm.loadingDragonRank.text);
        Assert.Equal("[999999]100000", gm.loadingDragonNextReward.text);
        Assert.True(Engine.RunUntil(() => gm.loadingDragonPanel.alpha >= 1f, 2f));

        Application.loadedLevelName = "_DragonLair";
        gm.OpenContinueButton();
        Assert.True(gm.loadingDragonContinueButton[0].activeSelf);
        DragonController dragon = new GameObject("Dragon").AddComponent<DragonController>();
        // Closing the dragon loading screen starts the encounter on the DragonController that was
        // added to the scene.
        gm.CloseLoadingDragon();
        Assert.True(dragon.encounterStarted);
        Assert.True(Engine.RunUntil(() => !gm.loadingDragonRoot.activeSelf, 3f));
    }

    [Fact]
    public void MessagePanelSizesClosesOnItsTimerAndPlacesSplitScreenSlots()
    {
        GM gm = Started();
        // Two text lines make the back 80 high and place the slot at y = -40. The input blocker
        // stays on until a couple of frames after the message closes.
        gm.ShowMessageExtra("PRESS START\nTO JOIN", 0, 0.3f, true, 0);
        Assert.True(gm.inputBlocker.activeSelf);
        Frames(1);
        Assert.Equal(80, gm.messageBack[0].height);
        Assert.True(gm.messageControllerPress[0].activeSelf);
        Assert.False(gm.messageKBPress[0].activeSelf);
        Assert.Equal(-40f, gm.moveRoots[0].localPosition.y);
        Assert.True(Engine.RunUntil(() => !gm.moveRoots[0].gameObject.activeSelf, 2f));
        Frames(2);
        Assert.False(gm.inputBlocker.activeSelf);

        // A timed message shown over a running timer keeps its own time.
        gm.ShowMessage("FIRST", 0, 0.3f);
        Frames(2);
        gm.ShowMessage("SECOND", 0, 1.2f);
        // The first 0.3-second timer would have run out within 0.8 seconds, yet the message stays
        // open for the 1.2 seconds of the second one.
        Assert.False(Engine.RunUntil(() => !gm.moveRoots[0].gameObject.activeSelf, 0.8f));
        Assert.True(Engine.RunUntil(() => !gm.moveRoots[0].gameObject.activeSelf, 2f));

        new GameObject("Cameras").AddComponent<CameraManager>().isSplitscreen = true;
        gm.ShowMessage("P1", 0);
        gm.ShowMessage("P2", 1);
        Frames(1);
        // In split screen the two slots sit a quarter of the screen width left and right of the
        // middle.
        Assert.Equal(-Screen.width / 4, gm.moveRoots[0].localPosition.x);
        Assert.Equal(Screen.width / 4, gm.moveRoots[1].localPosition.x);
        new GameObject("Campaigns").AddComponent<UICampaignLoader>().open = true;
        gm.ShowMessage("CAMPAIGN", 1);
        Frames(1);
        // While the campaign loader is open, a message slot moves down to y = -180.
        Assert.Equal(-180f, gm.moveRoots[1].localPosition.y);
        gm.CloseMessage(1);
        Assert.False(gm.moveRoots[1].gameObject.activeSelf);
    }

    /// <summary>
    /// Every level fades to black, saves the adventures, clears theCharacters and raises
    /// logoCounter from 4 to 5. Only _DragonLair opens the dragon loading screen, only _Editor sets
    /// the Editor state, and _Adventure also saves the user with the character's level.
    /// </summary>
    [Theory]
    [InlineData("_DragonLair", "")]
    [InlineData("_Editor", "")]
    [InlineData("_Menu", "")]
    [InlineData("_Adventure", "a1")]
    public void LoadLevelTakesItsPathAndSaves(string level, string adventure)
    {
        GM gm = Started();
        gm.logoCounter = 4;
        gm.adventureToLoad = adventure;
        gm.GetNextPlayer(0).level = 5;
        AdventureManager.inst.needsSaving = true;
        CampaignManager.inst.localCampaigns.Clear();
        Item.itemsReady = false;
        gm.LoadLevel(level);
        Assert.True(Engine.RunUntil(() => gm.backFader.color.a >= 1f, 5f));
        // _Menu waits for Item.itemsReady: with it false the level has still not loaded after ten
        // frames, and setting it lets the load go on.
        if (level == "_Menu")
        {
            Frames(10);
            Assert.NotEqual(level, Application.loadedLevelName);
            Item.itemsReady = true;
        }
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == level && !gm.backFader.gameObject.activeSelf, 10f));
        Assert.Equal(5, gm.logoCounter);
        Assert.False(AdventureManager.inst.needsSaving);
        Assert.True(File.Exists(Path.Combine(data, "adventures_shipping.xml")));
        Assert.Empty(GM.theCharacters);
        Assert.Equal(level == "_DragonLair", gm.loadingDragonRoot.activeSelf);
        Assert.Equal(level == "_Editor" ? GameState.Editor : GameState.Game, gm.state);
        if (level == "_Adventure")
            Assert.Contains("<level>5</level>", File.ReadAllText(Path.Combine(data, "users", "76561197960287930.xml")));
    }

    [Fact]
    public void ALoadAskedForDuringAnotherWaitsAndKeepsItsFade()
    {
        GM gm = Started();
        gm.logoCounter = 4;
        gm.LoadLevel("_Editor");
        // Asked while _Editor is still loading, this second load runs only after the first has
        // finished.
        gm.LoadLevel("_DragonLair");
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "_Editor", 10f));
        Assert.True(Engine.RunUntil(() => gm.loadingDragonRoot.activeSelf, 5f));
        // The second load waits on the dragon message. While it waits the fader stays fully black
        // and does not fade back in.
        gm.CloseMessage();
        Frames(3);
        Assert.Equal(1f, gm.backFader.color.a);
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "_DragonLair" && !gm.backFader.gameObject.activeSelf, 10f));
    }

    [Fact]
    public void FadesRunTheBackFaderInAndOut()
    {
        GM gm = Started();
        gm.FadeToBlack(true);
        Assert.True(gm.backFader.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => gm.backFader.color.a >= 1f, 2f));
        gm.FadeToBlack(false);
        Assert.True(Engine.RunUntil(() => !gm.backFader.gameObject.activeSelf, 2f));
        Assert.Equal(0f, gm.backFader.color.a);
        gm.FadeToBlackInOutMap(0.2f, 0.2f);
        Assert.True(Engine.RunUntil(() => gm.backFader.color.a >= 1f, 2f));
        Assert.True(Engine.RunUntil(() => gm.backFader.color.a <= 0f, 2f));
        gm.FadeBackground(0.1f, 0.5f);
        // FadeBackground moves the blocker sprite's alpha to the given target, 0.5 here.
        Assert.True(Engine.RunUntil(() => gm.allBackBlocker.GetComponent<UISprite>().alpha == 0.5f, 2f));
    }

    [Fact]
    public void ResolutionAndFullscreenSwitchesArePersisted()
    {
        GM gm = Started();
        Assert.Contains("1280x720", gm.supportedResolutionsStrings);
        Assert.DoesNotContain("800x600", gm.supportedResolutionsStrings);
        UITitleSafe anchor = new GameObject("Anchor").AddComponent<UITitleSafe>();
        anchor.side = new Vector2(1f, 0f);
        Frames(1);
        bool fullscreen = Screen.fullScreen;
        // The second call, made while the first is still switching, leaves no trace: the stored
        // values are the first one's.
        gm.SwitchResolution(new Vector2(1280, 720), true);
        gm.SwitchResolution(new Vector2(1600, 900), false);
        Assert.True(Engine.RunUntil(() => !gm.switchingResolutions, 2f));
        Assert.Equal(1280, PlayerPrefs.GetInt("Screenmanager Resolution Width"));
        Assert.Equal(720, PlayerPrefs.GetInt("Screenmanager Resolution Height"));
        Assert.Equal("1280x720", gm.resolution);
        Assert.Equal(720, gm.betterRoot.manualHeight);
        // An anchor with side (1, 0) lands at 90% of half the width: 1280 * 0.9 / 2 = 576.
        Assert.Equal(1280 * 0.9f / 2f, anchor.transform.localPosition.x);
        gm.SwitchFS();
        Frames(5);
        // After the switch, Screen.fullScreen and the stored flag (1 or 0) match the value read
        // before the resolution switches.
        Assert.Equal(fullscreen, Screen.fullScreen);
        Assert.Equal(fullscreen ? 1 : 0, PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode"));
    }

    [Fact]
    public void WordFiltersRejectWhatEachRuleForbids()
    {
        // The word checks need no loaded level, so the scene is only built, not run to __Setup02.
        GM gm = Build("1");
        Assert.True(gm.CheckParagraph("a fine day"));
        foreach (string bad in new[] { " lead", "a", "café", "my user", "test", "a/b", "a\u007Fb", "50%", "what the fuck", "wanker" })
            Assert.False(gm.CheckParagraph(bad), bad);

        // The new check trims the text first and reports which rule failed. The minimum length is
        // a parameter, and a third argument of true allows reserved words.
        Assert.Equal(BadWordResult.OK, gm.CheckParagraph_New("  a fine day "));
        Assert.Equal(BadWordResult.EMPTY, gm.CheckParagraph_New("   "));
        Assert.Equal(BadWordResult.SHORT, gm.CheckParagraph_New("ab", 3));
        Assert.Equal(BadWordResult.NONASCII, gm.CheckParagraph_New("café"));
        Assert.Equal(BadWordResult.RESERVED, gm.CheckParagraph_New("my user"));
        Assert.Equal(BadWordResult.OK, gm.CheckParagraph_New("my user", 2, true));
        Assert.Equal(BadWordResult.PUNCTUATION, gm.CheckParagraph_New("a\u007Fb"));
        Assert.Equal(BadWordResult.PUNCTUATION, gm.CheckParagraph_New("a*b"));
        Assert.Equal(BadWordResult.BAD, gm.CheckParagraph_New("bullshit"));

        Assert.True(gm.CheckName("Dragonslayer"));
        // Each name breaks one rule: too short, trailing space, forbidden word, non-ASCII letter
        // or digit, reserved text, forbidden character, control character, or a bad word inside or
        // as a word.
        foreach (string bad in new[] { "abc", "Bob ", "RAPE", "Zoë1", "MY ADVENTURE", "ENTER NAME", "a@bcd", "a\u007Fbcd", "Fuckface", "slayer wtf" })
            Assert.False(gm.CheckName(bad), bad);
        Assert.True(gm.CheckCharName("Bob"));
        // Character names accept three letters, as "Bob" shows, but not two.
        Assert.False(gm.CheckCharName("Ab"));
        Assert.False(gm.CheckCharName("THE AUTHOR"));
    }

    [Fact]
    public void MouseWheelAndSoundFollowTheUserOptions()
    {
        GM gm = Started();
        Input.SetAxis("Mouse ScrollWheel", 0.5f);
        Assert.Equal(0.5f, GM.GetMouseWheel());
        UserManager.master.s.invertScroll = true;
        // invertScroll flips the sign of the wheel value.
        Assert.Equal(-0.5f, GM.GetMouseWheel());
        UserManager.master.s.volumeSound = 0.25f;
        Assert.True(GM.CanSFX());
        Assert.Equal(0.25f, GM.GetSoundVolume());
        UserManager.master.s.volumeSound = 0f;
        Assert.False(GM.CanSFX());
        // lastVolume is set to -1 beforehand, so seeing it still -1 shows that no sound was played
        // at volume 0.
        SoundManager.inst.lastVolume = -1f;
        gm.OpenContinueButton();
        Assert.Equal(-1f, SoundManager.inst.lastVolume);
    }

    [Fact]
    public void AdventureResetIsPostedAndItsFailureLogged()
    {
        GM gm = Started();
        resetStatus = 200;
        string log = Console(() =>
        {
            gm.ResetAdventures();
            // Waits until the listener has recorded the posted form, then runs a few frames so the
            // game sees the finished request and logs its reply.
            Assert.True(Engine.RunUntil(() => lastRequest != string.Empty, 5f));
            Frames(5);
        });
        Assert.Equal("userid=76561197960287930", lastRequest);
        Assert.Contains("RESET: reset ok", log);
        Assert.DoesNotContain("FAILED", log);

        resetStatus = 500;
        lastRequest = string.Empty;
        log = Console(() =>
        {
            gm.ResetAdventures();
            Assert.True(Engine.RunUntil(() => lastRequest != string.Empty, 5f));
            Frames(5);
        });
        // The WWW error text starts with the status code, so a 500 reply is logged as "FAILED TO
        // RESET ADVENTURES: 500".
        Assert.Contains("FAILED TO RESET ADVENTURES: 500", log);
    }

    [Fact]
    public void CampaignFlagIsSetOnTheRoomByTheMasterOnly()
    {
        GM gm = Started();
        PhotonNetwork.room = new Room("r");
        // While this client is not master, setting the flag writes nothing to the room; as master
        // it stores "CAMP" = true.
        gm.adventureIsCampaign = true;
        Assert.False(PhotonNetwork.room.customProperties.ContainsKey("CAMP"));
        PhotonNetwork.isMasterClient = true;
        gm.adventureIsCampaign = true;
        Assert.Equal(true, PhotonNetwork.room.customProperties["CAMP"]);
        Assert.True(gm.adventureIsCampaign);
    }

    [Fact]
    public void LightingTextureOverrideAndLogoItemsClearing()
    {
        GM gm = Build("1");
        // The global texture is cleared first, so Assert.Same proves this call set it.
        Shader.SetGlobalTexture("_LightTextureOverride", null);
        gm.SetOverrideLightingTexture();
        Assert.Same(gm.lightTextureOverride, Shader.GetGlobalTexture("_LightTextureOverride"));
        gm.lightTextureOverride = null;
        Assert.Contains("No texture for new light ramp", Console(gm.SetOverrideLightingTexture));

        gm.ClearLogoItemsNow();
        Frames(1);
        // Destroyed objects compare equal to null only after the frame in which they were
        // destroyed, hence one frame before the check.
        Assert.All(gm.toRemoveAtMenu, o => Assert.True(o == null));
    }

    [Fact]
    public void ColouredLoggingFollowsTheLogLevel()
    {
        uTools.logLevel = uTools.LogLevels.Warnings;
        string log = Console(() =>
        {
            uTools.Log("m", Color.red);
            uTools.LogWarning("w", "00FF00");
            uTools.LogError("e", Color.red);
            uTools.Log("plain");
        });
        uTools.logLevel = uTools.LogLevels.Off;
        log += Console(() => uTools.LogWarning("off", Color.red));
        uTools.logLevel = uTools.LogLevels.Errors;
        // Colours become "#RRGGBB" tags, and a hex string is used as given. At Warnings, "e" is
        // not printed, and at Off the warning is not printed either.
        Assert.Equal("<color=\"#FF0000\">m</color>|Warning: <color=\"#00FF00\">w</color>|plain|", log.Replace(Environment.NewLine, "|"));
    }

    [Fact]
    public void ColourConversionsUseTheZeroTo255Scale()
    {
        Color c = uTools.RGB2Color(255f, 127.5f, 0f);
        Assert.Equal(new[] { 1f, 0.5f, 0f, 1f }, new[] { c.r, c.g, c.b, c.a });
        // G is 0.5, and 0.5 * 255 = 127.5 gives "7F": 127, not 128. Color2RGB, by contrast,
        // returns 127.5 unrounded, with alpha 255.
        Assert.Equal("#FF7F00", uTools.Color2HTML(c));
        Assert.Equal("#0A0B0C", uTools.RGB2HTML(10, 11, 12));
        Assert.Equal(new Vector4(255f, 127.5f, 0f, 255f), uTools.Color2RGB(c));
    }
}
