// The game's first scene (__Setup01) built in code, as the engine would load it: the persistent managers and GM with its UI.
using System;
using UnityEngine;

namespace GameHost
{
    /// <summary>
    /// In Unity, AddComponent on an active object runs Awake at once, so every manager below is
    /// awake before GM is.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// A null parent leaves the object at the root, and an inactive object keeps components
        /// added to it from waking until it is activated.
        /// </summary>
        static GameObject Go(string name, Transform parent, bool active = true)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent;
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// With active false, the object is deactivated before T is added, so T's Awake waits until
        /// the object and its parents are active.
        /// </summary>
        static T Add<T>(string name, Transform parent, bool active = true) where T : Component
        {
            return Go(name, parent, active).AddComponent<T>();
        }

        // Resets the engine, loads the scene in __Setup01 and returns its GM (awake); frames are left to the caller.
        public static GM Build()
        {
            Engine.Reset();
            // Set before any component wakes, so code that reads loadedLevelName during Awake sees
            // __Setup01.
            Application.loadedLevelName = "__Setup01";

            // Each manager sits on its own active root object, so the managers wake in this list's
            // order; for example, UserManager wakes before SteamManager.
            foreach (Type t in new[] { typeof(UserManager), typeof(IC), typeof(NM), typeof(SteamManager), typeof(AdventureManager), typeof(CampaignManager), typeof(HintManager), typeof(ItemProgressManager), typeof(SoundManager), typeof(PropManager), typeof(EnemyManager), typeof(MeshBuilder), typeof(CoroutineHandler) })
                new GameObject(t.Name).AddComponent(t);

            // Built inactive so GM's fields are filled before its Awake, as a scene's are.
            GameObject root = new GameObject("GM");
            root.SetActive(false);
            GM gm = root.AddComponent<GM>();
            // These asset fields get empty objects rather than null before GM wakes.
            gm.boldFont = new Font();
            gm.newLightingShader = new Shader();
            gm.lightTextureOverride = new Texture2D();
            gm._cursor = new Texture2D();
            gm.lorlatixAudio = new AudioClip();
            gm.enemyFlashMaterial = new Material();
            // An empty array rather than null, so code that walks keyColors simply finds no
            // entries.
            gm.keyColors = new Color[0];

            // The UI root is a child of GM's inactive object, so it and everything under it wake
            // together with GM when root is activated.
            gm.betterRoot = Add<UIRootBetter>("UI Root", root.transform);
            Transform ui = gm.betterRoot.transform;
            gm.masterUICamera = Add<UICamera>("Camera", ui);
            gm.versionLabel = Add<UILabel>("Version", ui);
            // Created inactive, and alpha 0 keeps it fully transparent until something raises it.
            gm.backFader = Add<UISprite>("Back Fader", ui, false);
            gm.backFader.alpha = 0f;
            // Active but at alpha 0, so the blocker and the first logo exist yet are invisible at
            // start.
            gm.allBackBlocker = Add<UISprite>("Back Blocker", ui).gameObject;
            gm.allBackBlocker.GetComponent<UISprite>().alpha = 0f;
            gm.sprocketLogo = Add<UISprite>("Logo 1", ui).gameObject;
            gm.sprocketLogo.GetComponent<UISprite>().alpha = 0f;
            // The later logos and the title logo start inactive, unlike the first logo.
            gm.lorlatixLogo = Add<UISprite>("Logo 2", ui, false).gameObject;
            gm.unityLogo = Add<UISprite>("Logo 3", ui, false).gameObject;
            gm.ftdLogo = Add<UISprite>("Title Logo", ui, false).gameObject;
            // The Animation is added while root is still inactive, so it wakes with the rest.
            gm.ftdLogoAnimation = gm.ftdLogo.AddComponent<Animation>();
            // The array refers to the same four logo objects as the fields, so a change made
            // through either one shows in both.
            gm.toRemoveAtMenu = new[] { gm.sprocketLogo, gm.lorlatixLogo, gm.unityLogo, gm.ftdLogo };
            gm.quitMessage = Go("Quit Message", ui, false);
            gm.panel_SetPlayername = Go("Set Player Name", ui, false);
            gm.inputBlocker = Go("Input Blocker", ui, false);
            gm.controllerSwitcher = Go("Controller Switcher", ui, false);
            gm.spinner = Go("Spinner", ui, false);
            gm.pleaseWait = Go("Please Wait", ui, false);
            gm.ps4SelectMasterPanel = Go("Select Master", ui, false);
            gm.networkUI = Go("Network UI", ui, false);
            // networkUIroot is the transform of networkUI, not a separate object.
            gm.networkUIroot = gm.networkUI.transform;

            // Its Back and Label children are active themselves, but stay inactive in the
            // hierarchy until the message root is activated.
            gm.networkMessageRoot = Go("Network Message", ui, false);
            Transform n = gm.networkMessageRoot.transform;
            gm.networkMessageBack = Add<UISprite>("Back", n);
            gm.networkMessageLabel = Add<UILabel>("Label", n);

            // The panel is created inactive at alpha 0, and loadingDragonRoot is that same panel's
            // object.
            gm.loadingDragonPanel = Add<UIPanel>("Loading Dragon", ui, false);
            gm.loadingDragonPanel.alpha = 0f;
            gm.loadingDragonRoot = gm.loadingDragonPanel.gameObject;
            Transform d = gm.loadingDragonRoot.transform;
            gm.loadingDragonBack = Add<UISprite>("Back", d);
            gm.loadingDragonNewMessage = Go("New", d, false);
            // Index 0 is the mouse button and index 1 the controller button, for both this panel
            // and the adventure panel.
            gm.loadingDragonContinueButton = new[] { Go("Continue Mouse", d, false), Go("Continue Controller", d, false) };
            gm.loadingDragonHealth = Add<UILabel>("Health", d);
            gm.loadingDragonHealthSlider = Add<UISlider>("Health Slider", d);
            gm.loadingDragonScrolls = Add<UILabel>("Scrolls", d);
            gm.loadingDragonRank = Add<UILabel>("Rank", d);
            gm.loadingDragonKills = Add<UILabel>("Kills", d);
            gm.loadingDragonNextReward = Add<UILabel>("Next Reward", d);
            gm.loadingDragonHint = Add<UILabel>("Hint", d);

            gm.loadingAdventurePanel = Add<UIPanel>("Loading Adventure", ui, false);
            gm.loadingAdventurePanel.alpha = 0f;
            gm.loadingAdventureRoot = gm.loadingAdventurePanel.gameObject;
            Transform a = gm.loadingAdventureRoot.transform;
            gm.loadingAdventureName = Add<UILabel>("Name", a);
            gm.loadingAdventureAuthor = Add<UILabel>("Author", a);
            gm.loadingAdventureDifficulty = Add<UILabel>("Difficulty", a);
            gm.loadingAdventureDescription = Add<UILabel>("Description", a);
            gm.loadingAdventureHint = Add<UILabel>("Hint", a);
            gm.loadingContinueButton = new[] { Go("Continue Mouse", a, false), Go("Continue Controller", a, false) };
            // The display's label array stays empty, so Populate on it loops zero times and
            // changes nothing.
            gm.loadingDiffDisplay = Add<UIDifficultyDisplay>("Difficulty Display", a);
            // Three badges, all inactive: by name, index 0 is community, 1 is own and 2 is
            // featured.
            gm.ugcBadge = new[] { Go("Badge Community", a, false), Go("Badge Own", a, false), Go("Badge Featured", a, false) };
            gm.rewardsRoot = Go("Rewards", a, false);

            // Message slot 0, and 1 for the second player in split screen.
            gm.moveRoots = new Transform[2];
            // Every message array has length 2 and is filled at the same index in the loop below,
            // so all of slot i's parts sit under moveRoots[i].
            gm.backFiller = new UISprite[2];
            gm.messageBack = new UISprite[2];
            gm.messageOutline = new UISprite[2];
            gm.messageLabel = new UILabel[2];
            gm.messageControllerPress = new GameObject[2];
            gm.messageKBPress = new GameObject[2];
            for (int i = 0; i < 2; i++)
            {
                // The chained assignment fills moveRoots[i] and hands the same transform to m as
                // the parent of the children below.
                Transform m = gm.moveRoots[i] = Go("Message " + i, ui, false).transform;
                gm.backFiller[i] = Add<UISprite>("Filler", m);
                gm.messageBack[i] = Add<UISprite>("Back", m);
                gm.messageOutline[i] = Add<UISprite>("Outline", m);
                gm.messageLabel[i] = Add<UILabel>("Label", m);
                gm.messageControllerPress[i] = Go("Controller Press", m, false);
                gm.messageKBPress[i] = Go("Keyboard Press", m, false);
            }

            // Activating root runs the Awake of GM and of every component below it whose own
            // object is active; the objects made inactive stay asleep.
            root.SetActive(true);
            return gm;
        }
    }
}
