// The host's part: builds in code the two scenes that Unity would load from scene files, with their
// objects, references and button wiring, and what the engine's animations would trigger. Art and
// sound are blank, named placeholders.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using TMPro.Examples;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Each scene builder runs when the engine loads that scene. buildMain fills the static mixer
/// groups and prize fields that buildCrane reads later, so the main scene has to be built before
/// the crane scene.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// These names are the keys passed to RegisterScene and LoadScene.
    /// </summary>
    public const string Main = "MainScene";
    public const string Crane = "CraneScene";

    /// <summary>
    /// Set by buildMain and read afterwards: sound() and buildCrane route effects to sfxGroup,
    /// while musicGroup serves only the background music.
    /// </summary>
    static AudioMixerGroup musicGroup, sfxGroup;
    /// <summary>
    /// Filled by makePrizes with the three major prizes that are not the ring box.
    /// </summary>
    static PrizeParent[] specials;
    static PrizeParent ringBox, capsule;

    /// <summary>Registers both scenes with the engine stand-in.</summary>
    public static void Register()
    {
        // The builders are handed over as delegates and run only when their scene loads.
        Engine.RegisterScene(Main, buildMain);
        Engine.RegisterScene(Crane, buildCrane);
    }

    /// <summary>
    /// A UI object is created with a RectTransform, so the casts in ui&lt;T&gt;, on the Canvas and
    /// in Host's screen command succeed; SetParent with false keeps the new local values as they
    /// are.
    /// </summary>
    static GameObject obj(string name, Transform parent = null, bool ui = false)
    {
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        if (parent) go.transform.SetParent(parent, false);
        return go;
    }

    static T add<T>(string name, Transform parent = null) where T : Component => obj(name, parent).AddComponent<T>();

    /// <summary>
    /// Every UI element gets the same 240x60 size, placed at an (x, y) offset relative to its
    /// parent.
    /// </summary>
    static T ui<T>(string name, Transform parent, float x = 0, float y = 0) where T : Component
    {
        var go = obj(name, parent, true);
        var rect = (RectTransform)go.transform;
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(240, 60);
        return go.AddComponent<T>();
    }

    static Vector3 at(float x, float y, float z) => new Vector3(x, y, z);

    /// <summary>
    /// This creates a silent mono clip at 44.1 kHz; a 0.5 s clip has 22050 samples and a 0.05 s
    /// beep has 2205.
    /// </summary>
    static AudioClip clip(string name, float seconds = 0.5f) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);

    static Sprite sprite(string name) => new Sprite { name = name };

    /// <summary>
    /// Reads Dialogue/NAME.txt next to the executable, so a missing file throws while the scene is
    /// being built.
    /// </summary>
    static TextAsset script(string name) =>
        new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Dialogue", name + ".txt"))) { name = name };

    /// <summary>
    /// Every source made here outputs to sfxGroup, which is why it can only be used after buildMain
    /// has created that group.
    /// </summary>
    static AudioSource sound(string name, Transform parent, AudioClip clip, bool loop = false)
    {
        var source = add<AudioSource>(name, parent);
        source.clip = clip;
        source.loop = loop;
        source.outputAudioMixerGroup = sfxGroup;
        return source;
    }

    static Button button(string name, Transform parent, UnityAction onClick, float x = 0, float y = 0)
    {
        var b = ui<Button>(name, parent, x, y);
        b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>
    /// All sliders sit at x = 400; only their y differs.
    /// </summary>
    static Slider slider(string name, Transform parent, float min, float max, float y)
    {
        var s = ui<Slider>(name, parent, 400, y);
        s.minValue = min;
        s.maxValue = max;
        return s;
    }

    /// <summary>
    /// Links the slider to a save-data field by name and adds a value label as a child named after
    /// the slider plus "Value".
    /// </summary>
    static void bind<T>(SaveDataSliderBinding<T> binding, Slider slider, string field, SaveDataSliderBinding<T>.TextDisplayStyle style) where T : struct
    {
        binding.Slider = slider;
        binding.SaveDataFieldName = field;
        binding.TextStyle = style;
        binding.ValueTextDisplay = ui<TextMeshProUGUI>(slider.name + "Value", slider.transform);
        // Every value the slider reports is forwarded to binding.Value, so moving the slider, for
        // example through Host's slide command, writes to the save field.
        slider.onValueChanged.AddListener(v => binding.Value = v);
    }

    /// <summary>Sets a private serialized field, as the inspector would.</summary>
    static void inspect(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// The root goes to Engine.MakeAsset and serves as a prefab for AllPrizePrefabs and the
    /// contents generator; a null reaction means no post-win script.
    /// </summary>
    static PrizeParent prize(string name, string description, bool major, string reaction)
    {
        var root = obj(name);
        Engine.MakeAsset(root);
        var p = root.AddComponent<PrizeParent>();
        p.PrizeName = name;
        p.PrizeDesc = description;
        p.MajorPrize = major;
        p.PostWinConvo = reaction == null ? null : script(reaction);
        // The arrays start empty rather than null, and only the capsule replaces them.
        p.InnerPrizes = new InnerPrize[0];
        p.DisableWithPhysics = new GameObject[0];
        // The physical part is a Body child holding a Rigidbody, a 0.2-unit box collider and a
        // renderer.
        var body = add<Rigidbody>("Body", root.transform);
        body.gameObject.AddComponent<BoxCollider>().size = at(0.2f, 0.2f, 0.2f);
        body.gameObject.AddComponent<MeshRenderer>();
        // Every prize gets an Animation, but only the capsule gives it an end event.
        root.AddComponent<Animation>();
        return p;
    }

    /// <summary>
    /// An inner prize is an asset object with a renderer, its token effect, and an optional
    /// reaction script.
    /// </summary>
    static InnerPrize inner(string name, TokenEffect effect, string reaction = null)
    {
        var go = obj(name);
        Engine.MakeAsset(go);
        go.AddComponent<MeshRenderer>();
        return new InnerPrize { Prefab = go, Effect = effect, PostWinConvo = reaction == null ? null : script(reaction) };
    }

    static void makePrizes()
    {
        specials = new[]
        {
            prize("Teddy", "A plush bear with a stitched smile.", true, "TeddyReaction"),
            prize("Robot", "A wind-up robot that almost walks.", true, "RobotReaction"),
            prize("Duck", "A rubber duck. It squeaks.", true, "DuckReaction"),
        };
        // The object stays named "RingBox" for Find, while PrizeName becomes "Ring Box", so Show's
        // prize list prints it with the space.
        ringBox = prize("RingBox", "A small velvet box.", true, "RingBoxReaction");
        ringBox.PrizeName = "Ring Box";
        ringBox.IsRingBox = true;

        // The capsule is a minor prize with no reaction of its own; its Shell and Lid renderers
        // sit beside a randomizer holding three materials.
        capsule = prize("Capsule", "A plastic capsule with something inside.", false, null);
        add<MeshRenderer>("Shell", capsule.transform);
        add<MeshRenderer>("Lid", capsule.transform);
        capsule.gameObject.AddComponent<GachaMaterialRandomizer>().Materials =
            new[] { "Red", "Blue", "Yellow" }.Select(m => new Material { name = m }).ToArray();
        // Inner is where an inner prize is placed, and Seal is the one object the capsule disables
        // along with physics.
        capsule.InnerPrizeParent = obj("Inner", capsule.transform);
        capsule.DisableWithPhysics = new[] { obj("Seal", capsule.transform) };
        // Four possible contents, of which only the sticker carries a reaction script.
        capsule.InnerPrizes = new[]
        {
            inner("TokenPair", TokenEffect.Normal),
            inner("LaserToken", TokenEffect.Laser),
            inner("HandToken", TokenEffect.DirectControl),
            inner("Sticker", TokenEffect.None, "StickerReaction"),
        };
        capsule.GetComponent<Animation>().endEvents = new[] { "PlayEffect" };
    }

    /// <summary>
    /// Each Emotion value gets two sprites per kind, named like "Bear-portrait-Happy" and
    /// "Bear-portrait-Happy-1", so four emotions give eight sprites for portraits and eight for
    /// full views.
    /// </summary>
    static DialogueSpeaker speaker(string name, Transform parent)
    {
        EmoteSprites[] sprites(string kind) => Enum.GetValues<Emotion>()
            .Select(e => new EmoteSprites { Emotion = e, Sprites = new[] { sprite($"{name}-{kind}-{e}"), sprite($"{name}-{kind}-{e}-1") } })
            .ToArray();
        return new DialogueSpeaker
        {
            Name = name,
            Portrait = ui<Image>(name + "Portrait", parent),
            Full = ui<Image>(name + "Full", parent),
            PortraitSprites = sprites("portrait"),
            FullSprites = sprites("full"),
            SpeechBeep = clip(name + "Beep", 0.05f),
        };
    }

    static void buildMain()
    {
        var gm = add<GameManager>("GameManager");
        // The mixer and both groups are created before anything that outputs to them, and the
        // groups stay in static fields so the crane scene reuses the same sfxGroup.
        gm.AudioMixer = new AudioMixer { name = "Mixer" };
        musicGroup = new AudioMixerGroup { name = "Music" };
        sfxGroup = new AudioMixerGroup { name = "SFX" };

        // The canvas starts at 1920x1080; Host's screen command resizes this same RectTransform.
        var canvas = obj("Canvas", null, true);
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920, 1080);
        // The UI animator gets no layers, only the trigger actions set near the end of this
        // method.
        gm.UIAnimator = canvas.AddComponent<Animator>();

        var pivot = add<LeanControl>("CameraPivot");
        var cam = add<Camera>("Main Camera", pivot.transform);
        cam.transform.position = at(0, 2.5f, -3);
        // ViewportAdjust receives both the camera and the canvas it reads.
        var viewport = cam.gameObject.AddComponent<ViewportAdjust>();
        viewport.MainCam = cam;
        viewport.Canvas = (RectTransform)canvas.transform;
        gm.MainCamera = cam.gameObject.AddComponent<CameraAnimationCallbacks>();
        // The camera animator has one layer that starts, and restarts on activation, in Idle.
        var camAnimator = gm.MainCamera.Animator = cam.gameObject.AddComponent<Animator>();
        camAnimator.AddLayer("Base Layer", "Idle");
        var camIntro = cam.gameObject.AddComponent<Animation>();
        camIntro.endEvents = new[] { "StartPlay" };
        // IntroAnim switches to the Intro state and starts a one-second Animation whose end sends
        // StartPlay to the camera's behaviours; the Intro state itself returns to Idle after one
        // second through the exit below.
        camAnimator.OnTrigger("IntroAnim", () => { camAnimator.Play("Intro"); camIntro.Play(); });
        camAnimator.AddExit("Intro", "Idle");

        // Three music tracks, each with a 2 s intro and an 8 s loop, all routed to the music
        // group.
        gm.BackgroundMusic = add<MusicPlayer>("BackgroundMusic");
        gm.BackgroundMusic.OutputGroup = musicGroup;
        gm.BackgroundMusic.Tracks = new[] { "Title", "Simple", "Energetic" }
            .Select(t => new MusicTrack { Name = t, Intro = clip(t + "Intro", 2), Loop = clip(t + "Loop", 8) }).ToArray();
        // The crowd noise is a loop-only track with no intro and goes through the effects group
        // rather than the music group.
        gm.BackgroundNoise = add<MusicPlayer>("BackgroundNoise");
        gm.BackgroundNoise.OutputGroup = sfxGroup;
        gm.BackgroundNoise.Tracks = new[] { new MusicTrack { Name = "Crowd", Loop = clip("CrowdLoop", 10) } };

        // The main menu: buttons with a shared hover badge, progress, settings and the cutscene viewer.
        var menu = gm.MainMenu = obj("MainMenu", canvas.transform, true);
        // One badge object is shared by all four menu buttons.
        var badge = ui<Image>("HoverBadge", menu.transform);
        badge.sprite = sprite("badge");
        // Names and actions pair up by index, so the two arrays must stay in the same order; the
        // buttons land at x = -400 and y = 200, 100, 0 and -100.
        var names = new[] { "Play", "Credits", "Quit", "DeleteSave" };
        var actions = new UnityAction[] { gm.PlayGame, gm.ShowCredits, gm.ExitGame, gm.DeleteAllSaveData };
        for (int i = 0; i < names.Length; i++)
        {
            button(names[i], menu.transform, actions[i], -400, 200 - 100 * i).gameObject.AddComponent<ButtonHoverBadge>().HoverBadge = badge;
        }
        var progress = add<ProgressDisplay>("Progress", menu.transform);
        progress.OpenersLabel = ui<TextMeshProUGUI>("Openers", progress.transform);
        progress.BigPrizeLabel = ui<TextMeshProUGUI>("BigPrizes", progress.transform);
        progress.EndingsLabel = ui<TextMeshProUGUI>("Endings", progress.transform);

        // Text speed runs from 0.5 to 4 and is shown as a multiplication factor.
        var speed = slider("TextSpeed", menu.transform, 0.5f, 4f, 200);
        bind(speed.gameObject.AddComponent<SaveDataSliderFloatBinding>(), speed, "TextSpeed", SaveDataSliderBinding<float>.TextDisplayStyle.MultiplicationFactor);
        // Two volume sliders, at y = 100 and y = 0. bind registers its listener first, so the save
        // value is already updated when ApplyVolumeSettings runs.
        foreach (var (field, y) in new[] { ("MusicVolume", 100), ("SFXVolume", 0) })
        {
            var volume = slider(field, menu.transform, 0f, 1f, y);
            bind(volume.gameObject.AddComponent<SaveDataSliderFloatBinding>(), volume, field, SaveDataSliderBinding<float>.TextDisplayStyle.Percentage);
            volume.onValueChanged.AddListener(v => gm.ApplyVolumeSettings());
        }
        // With whole numbers on, the starting tokens range over the integers 1 to 10.
        var tokens = slider("StartingTokens", menu.transform, 1f, 10f, -100);
        tokens.wholeNumbers = true;
        bind(tokens.gameObject.AddComponent<SaveDataSliderIntBinding>(), tokens, "StartingTokens", SaveDataSliderBinding<int>.TextDisplayStyle.Integer);
        var beeps = ui<Toggle>("SpeechBeeps", menu.transform, 400, -200);
        var beepBinding = beeps.gameObject.AddComponent<SaveDataCheckboxBoolBinding>();
        beepBinding.Toggle = beeps;
        beepBinding.SaveDataFieldName = "PlaySpeechBeeps";
        // As with the sliders, each toggle change is forwarded into the binding's save field.
        beeps.onValueChanged.AddListener(v => beepBinding.Value = v);

        var viewer = ui<TMP_Dropdown>("Cutscenes", menu.transform, 0, -300);
        var populator = viewer.gameObject.AddComponent<CutsceneListPopulator>();
        populator.Dropdown = viewer;
        // The button plays whichever cutscene the dropdown currently has selected.
        button("PlayCutscene", menu.transform, populator.PlaySelectedCutscene, 300, -300);

        // The credits panel has a 5-second Animation and starts inactive.
        gm.Credits = obj("Credits", canvas.transform, true);
        gm.Credits.AddComponent<Animation>().length = 5f;
        ui<TextMeshProUGUI>("CreditsText", gm.Credits.transform).text = "Thanks for playing!";
        gm.Credits.SetActive(false);

        // The crane controls, the lean buttons and the token tray.
        var craneUI = gm.ClawMachineUI = add<ClawMachineUI>("CraneUI", canvas.transform);
        // Each pad gets one PointerUp entry and one PointerDown entry; no listeners are attached
        // to them here.
        EventTrigger pad(string name)
        {
            var t = ui<EventTrigger>(name, craneUI.transform);
            t.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.PointerUp });
            t.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.PointerDown });
            return t;
        }
        craneUI.UpUiButton = pad("Up");
        craneUI.DownUiButton = pad("Down");
        craneUI.LeftUiButton = pad("Left");
        craneUI.RightUiButton = pad("Right");
        craneUI.GrabUiButton = pad("Grab");
        craneUI.ClawExtendSlider = ui<Slider>("Extend", craneUI.transform);
        craneUI.ClawCloseSlider = ui<Slider>("Close", craneUI.transform);
        craneUI.RetireButton = ui<Button>("Retire", craneUI.transform);
        craneUI.Camera = gm.MainCamera;
        // The lean buttons sit at the far left and right, x = -800 and x = 800, and call the
        // camera's lean handlers.
        gm.MainCamera.LeftButton = button("LeanLeft", craneUI.transform, gm.MainCamera.LeanLeftClicked, -800);
        gm.MainCamera.RightButton = button("LeanRight", craneUI.transform, gm.MainCamera.LeanRightClicked, 800);

        // The tray sits at y = -450; its token template is an asset with one type for each usable
        // effect, for example sprite "token-Laser" and clip "SpendLaser".
        gm.TokenTray = ui<TokenTray>("TokenTray", craneUI.transform, 0, -450);
        var token = obj("Token", null, true);
        Engine.MakeAsset(token);
        var machineToken = token.AddComponent<MachineToken>();
        machineToken.Image = token.AddComponent<Image>();
        machineToken.SFXEmitter = token.AddComponent<AudioSource>();
        machineToken.TokenTypes = new[] { TokenEffect.Normal, TokenEffect.Laser, TokenEffect.DirectControl }
            .Select(e => new TokenType { Effect = e, Sprite = sprite("token-" + e), SpendSFX = clip("Spend" + e) }).ToArray();
        gm.TokenTray.MachineToken = token;

        // The prize popup, whose clicks act once its opening animation state is running.
        var popup = gm.PrizePopup = ui<PrizePopup>("PrizePopup", canvas.transform);
        popup.PrizeDisplayLocation = at(0, 2.5f, -2);
        popup.PrizeName = ui<TextMeshProUGUI>("PrizeName", popup.transform, 0, 300);
        popup.PrizeDesc = ui<TextMeshProUGUI>("PrizeDesc", popup.transform, 0, -300);
        popup.Animator = popup.gameObject.AddComponent<Animator>();
        // The popup layer has a single state that shares the layer's name and restarts whenever
        // the popup is activated.
        popup.Animator.AddLayer("PrizePopup", "PrizePopup");

        // The dialogue reader with its three speakers, backgrounds and buttons.
        var reader = gm.DialogueReader = ui<DialogueReader>("Dialogue", canvas.transform);
        reader.Background = ui<Image>("DialogueBackground", reader.transform);
        reader.Speakers = new[] { speaker("Friend", reader.transform), speaker("Reptile", reader.transform), speaker("Bear", reader.transform) };
        // Backgrounds are looked up by name; "street" maps to the sprite "bg-street".
        reader.Backgrounds = new[] { "arcade", "street", "night" }.Select(b => new NamedSprite { Name = b, Sprite = sprite("bg-" + b) }).ToArray();
        reader.SpeakerLabel = ui<TextMeshProUGUI>("SpeakerLabel", reader.transform, -600, -300);
        reader.TextBoxContents = ui<TextMeshProUGUI>("DialogueText", reader.transform, 0, -400);
        // Speech beeps go through the effects group.
        reader.BeepPlayer = reader.gameObject.AddComponent<OverlappingAudioSource>();
        reader.BeepPlayer.OutputGroup = sfxGroup;
        button("Next", reader.transform, reader.ClickAdvance, 800, -400);
        button("Skip", reader.transform, reader.SkipToEnd, 800, 450);

        // The dropdown sample, as its scene sets it up.
        var sample = ui<DropdownSample>("DropdownSample", canvas.transform, 0, 450);
        // Each sample dropdown offers A, B and C. DropdownA starts at 0, the first option, and
        // DropdownB starts at -1.
        TMP_Dropdown dropdown(string name, int value)
        {
            var d = ui<TMP_Dropdown>(name, sample.transform);
            d.options.AddRange(new[] { "A", "B", "C" }.Select(o => new TMP_Dropdown.OptionData(o)));
            d.value = value;
            return d;
        }
        // inspect finds the field by name, so a misspelt name makes GetField return null, and the
        // SetValue call fails while the scene is being built.
        inspect(sample, "dropdownWithoutPlaceholder", dropdown("DropdownA", 0));
        inspect(sample, "dropdownWithPlaceholder", dropdown("DropdownB", -1));
        inspect(sample, "text", ui<TextMeshProUGUI>("SampleLabel", sample.transform));
        button("SampleButton", sample.transform, sample.OnButtonClick);

        // What the UI animator's transitions would do.
        gm.UIAnimator.OnTrigger("PlayGame", () => gm.MainMenu.SetActive(false));
        // The ClosePrize trigger hides the prize popup's modal state.
        gm.UIAnimator.OnTrigger("ClosePrize", () => gm.HideUI(GameManager.ModalState.PrizePopup));

        // makePrizes has to run first, because the prize list and the ring ending below refer to
        // the objects it creates.
        makePrizes();
        // The resulting order is the three specials, then the ring box, then the capsule.
        gm.AllPrizePrefabs = specials.Append(ringBox).Append(capsule).ToArray();
        gm.IntroCutscenes = new[] { script("Intro1"), script("Intro2") };
        // Transitions are chosen by the retired flag and a minimum count of big items.
        gm.EndingTransitions = new[]
        {
            new HaulDialog { Retired = false, MinBigItems = 0, Script = script("TransitionEmpty") },
            new HaulDialog { Retired = false, MinBigItems = 1, Script = script("TransitionHaul") },
            new HaulDialog { Retired = true, MinBigItems = 0, Script = script("TransitionRetired") },
        };
        // The ring ending qualifies with the ring box; the plain ending lists no qualifying items.
        gm.EndingCutscenes = new[]
        {
            new EndingCutscene { Name = "RingEnding", QualifyingItems = new[] { ringBox }, Script = script("EndingRing") },
            new EndingCutscene { Name = "PlainEnding", QualifyingItems = new PrizeParent[0], Script = script("EndingPlain") },
        };
    }

    static void buildCrane()
    {
        var machine = add<ClawMachine>("ClawMachine");
        // The machine's own sounds play from an AudioSource on the effects group.
        machine.gameObject.AddComponent<AudioSource>().outputAudioMixerGroup = sfxGroup;
        machine.GrabSFX = clip("Grab");
        machine.WinSFX = clip("Win", 1);
        machine.LoseSFX = clip("Lose", 1);
        machine.Display = add<TextMeshProUGUI>("Display", machine.transform);
        machine.Stick = add<StickMovement>("Stick", machine.transform);

        // The claw: the anchor rides the gantry, the cable and hand hang from it.
        var claw = machine.Claw = add<Claw>("Claw", machine.transform);
        // The anchor starts at (0, 2, 0); both cable pieces hang under it, and the hand hangs
        // under the lower cable, with joints on the lower cable and on the hand.
        claw.Anchor = add<Rigidbody>("Anchor", claw.transform);
        claw.Anchor.transform.position = at(0, 2, 0);
        claw.CableUpper = add<Rigidbody>("CableUpper", claw.Anchor.transform);
        claw.CableLower = add<Rigidbody>("CableLower", claw.Anchor.transform);
        claw.CableLower.gameObject.AddComponent<ConfigurableJoint>();
        claw.Hand = add<Rigidbody>("Hand", claw.CableLower.transform);
        claw.Hand.gameObject.AddComponent<ConfigurableJoint>();
        claw.CableGraphic = add<LineRenderer>("Cable", claw.Anchor.transform);
        // Three hinged fingers, Finger1 to Finger3, sit under the hand.
        claw.FingerUpper = new[] { 1, 2, 3 }.Select(i => add<HingeJoint>("Finger" + i, claw.Hand.transform)).ToArray();
        claw.Struts = new[] { obj("Strut1", claw.Hand.transform), obj("Strut2", claw.Hand.transform) };
        // The motor and extend noises loop, while the open sound plays once.
        claw.MotorNoise = sound("MotorNoise", claw.transform, clip("Motor", 2), true);
        claw.ExtendNoise = sound("ExtendNoise", claw.transform, clip("Extend", 2), true);
        claw.ClawOpen = sound("ClawOpen", claw.transform, clip("Open"));
        // The claw moves within a 2x2 square at height 2, and its home corner (1, 2, 1) lies
        // straight above the sucker at (1, 0.6, 1) and the detector at (1, 0.2, 1).
        claw.MinPos = at(-1, 2, -1);
        claw.MaxPos = at(1, 2, 1);
        claw.HomePos = at(1, 2, 1);
        claw.MaxXZVeloxity = 0.5f;
        claw.MaxYVeloxity = 1f;
        // The shadow copies only the anchor's x and z, because of the mask (1, 0, 1).
        var shadow = add<AxisTracker>("ClawShadow");
        shadow.ObjToFollow = claw.Anchor.gameObject;
        shadow.AxisMask = at(1, 0, 1);

        // The chute under the claw's home: suction pulls prizes down onto the detector.
        var detector = machine.Detector = add<PrizeDetector>("PrizeDetector");
        // The detector is a 0.5 x 0.3 x 0.5 trigger at the bottom of the chute.
        detector.PrizeDetected = new PrizeDetectedEvent();
        detector.transform.position = at(1, 0.2f, 1);
        var detectorBox = detector.gameObject.AddComponent<BoxCollider>();
        detectorBox.isTrigger = true;
        detectorBox.size = at(0.5f, 0.3f, 0.5f);
        var sucker = add<PrizeSucker>("PrizeSucker");
        // The suction points one unit straight down, inside a trigger box placed above the
        // detector.
        sucker.Suction = at(0, -1, 0);
        sucker.transform.position = at(1, 0.6f, 1);
        var suckerBox = sucker.gameObject.AddComponent<BoxCollider>();
        suckerBox.isTrigger = true;
        suckerBox.size = at(0.5f, 0.5f, 0.5f);
        add<BoxCollider>("Floor").size = at(4, 0.1f, 4);

        var contents = machine.ContentsGen = add<MachineContentsGen>("Contents");
        // Each volume is a trigger box placed under the contents object.
        BoxCollider volume(string name, Vector3 center, Vector3 size)
        {
            var box = add<BoxCollider>(name, contents.transform);
            box.isTrigger = true;
            box.center = center;
            box.size = size;
            return box;
        }
        // The spawn box spans x and z from -1 to 0.5, and the keepout box around home spans 0.5 to
        // 1.5, so they only touch at 0.5; the machine interior spans -1.5 to 1.5 across and 0 to 3
        // in height.
        contents.SpawnVolume = volume("SpawnVolume", at(-0.25f, 1, -0.25f), at(1.5f, 0.5f, 1.5f));
        contents.KeepoutVolume = volume("KeepoutVolume", at(1, 1, 1), at(1, 3, 1));
        contents.InsideMachineVolume = volume("InsideMachine", at(0, 1.5f, 0), at(3, 3, 3));
        // The generator makes 3 special prizes and 10 filler capsules, and the ring box is its
        // endgame prefab.
        contents.SpecialObjectPrefabs = specials.Select(p => p.gameObject).ToArray();
        contents.FillerObjectPrefabs = new[] { capsule.gameObject };
        contents.EndgamePrefab = ringBox.gameObject;
        contents.SpecialObjectsToGenerate = 3;
        contents.FillerObjectsToGenerate = 10;
        contents.AnimatedStartDelay = 1f;
        contents.AnimatedGenTime = 2f;
        contents.OutputGroup = sfxGroup;
        contents.RegularPrizeSpawn = clip("Pop");
        contents.BigPrizeSpawn = clip("BigPop");

        // The laser starts 0.1 below the hand and begins inactive, which is why Show prints no
        // laser line until the laser is turned on.
        var laser = machine.Laser = add<LaserAimAssist>("Laser");
        laser.StartPoint = claw.Hand.gameObject;
        laser.StartOffset = at(0, -0.1f, 0);
        laser.Line = laser.gameObject.AddComponent<LineRenderer>();
        laser.LaserLight = add<Light>("LaserLight", laser.transform);
        laser.gameObject.SetActive(false);
    }
}
