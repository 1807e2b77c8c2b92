/*
 * Runs the game's flow between the main menu, crane play, prize popups and dialogue cutscenes, and
 * owns the save file. Awake publishes the instance as Global, loads SaveData and adds the crane
 * scene if it isn't open yet. A round begins in PlayGame, which clears the round tallies and plays
 * an intro whose callback resumes PlayCrane. ShowPrize records major and ring-box prizes, and
 * PlayEndingCutscene uses those tallies to chain a transition script and an ending. Setting State
 * only shows that state's UI object, so callers hide the others with HideUI.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    private readonly string CraneSceneName = "CraneScene";

    /// <summary>
    /// ShowUI and HideUI map each value except Unknown to one UI object.
    /// </summary>
    public enum ModalState
    {
        Unknown,
        MainMenu,
        PlayCrane,
        PrizePopup,
        Cutscene,
    }

    /// <summary>
    /// Assigned in Awake; MachineToken and MachineContentsGen reach the game state through it.
    /// </summary>
    public static GameManager Global;

    public CameraAnimationCallbacks MainCamera;
    public Animator UIAnimator;
    public AudioMixer AudioMixer;
    public MusicPlayer BackgroundMusic;
    public MusicPlayer BackgroundNoise;

    public GameObject MainMenu;
    public GameObject Credits;
    public ClawMachineUI ClawMachineUI;
    public PrizePopup PrizePopup;
    public DialogueReader DialogueReader;
    public TokenTray TokenTray;
    public TextAsset[] IntroCutscenes;
    public EndingCutscene[] EndingCutscenes;
    public HaulDialog[] EndingTransitions;

    public ClawMachine CurrentClawMachine;
    public PrizeParent[] AllPrizePrefabs;

    public SaveData SaveData;
    /// <summary>
    /// Holds only major prize names for the current round and is passed to EndingCutscene.Qualifies
    /// and to SaveData; PlayGame replaces it with a new empty list.
    /// </summary>
    private List<string> prizesWonThisRound;
    /// <summary>
    /// Name of a ring-box prize won this round; when set, getEndingCutscene first looks for an
    /// ending that qualifies on this name alone.
    /// </summary>
    private string priorityPrize;
    /// <summary>
    /// Compared against HaulDialog.MinBigItems to pick the transition script in PlayEndingCutscene.
    /// </summary>
    private int majorPrizesWonThisRound;

    private ModalState state_;

    // ********************************** //
    // *** Unity Lifecycle Methods      *** //
    // ********************************** //

    private void Awake()
    {
        GameManager.Global = this;
        Load();

        // Subscribing before the additive load means the handler runs when the crane scene
        // finishes loading and makes it the active scene.
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;

        Scene craneScene = SceneManager.GetSceneByName(CraneSceneName);
        // Loading only when the scene isn't already open keeps a second copy of the crane scene
        // from being added.
        if (!craneScene.IsValid())
        {
            SceneManager.LoadScene(CraneSceneName, LoadSceneMode.Additive);
        }
    }

    private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        // Runs for every scene loaded from now on, not just the crane scene, and makes each one
        // the active scene in turn.
        SceneManager.SetActiveScene(scene);
    }

    private void Start()
    {
        BackgroundMusic.PlayTrack("Title");

        // The State setter only shows the menu, so the other three UI objects are hidden
        // explicitly.
        State = ModalState.MainMenu;
        HideUI(ModalState.PlayCrane);
        HideUI(ModalState.PrizePopup);
        HideUI(ModalState.Cutscene);

        ApplyVolumeSettings();
    }

    private void Update()
    {
    }

    /// <summary>
    /// Converts a 0..1 slider value to mixer decibels; a Lerp factor of 0 returns its first
    /// argument, so the result is 25·log10(t), e.g. t = 1 gives 0 dB and t = 0.5 gives about -7.5
    /// dB, while t = 0 is special-cased to -80 dB because log10(0) is negative infinity.
    /// </summary>
    private float tToDb(float t)
    {
        if (t == 0f) { return -80f; }
        return Mathf.Lerp(25f * Mathf.Log10(t), -80f, 0);
    }

    public void ApplyVolumeSettings()
    {
        // These names must match parameters exposed on the AudioMixer.
        AudioMixer.SetFloat("musicVolume", tToDb(SaveData.MusicVolume));
        AudioMixer.SetFloat("sfxVolume", tToDb(SaveData.SFXVolume));
    }

    // ********************************** //
    // *** Main Menu State Methods      *** //
    // ********************************** //

    public void FadeOut()
    {
        UIAnimator.SetBool("Fade", true);
    }

    public void FadeIn()
    {
        UIAnimator.SetBool("Fade", false);
    }

    public void ShowMainMenu()
    {
        // Saving here persists the progress recorded by PlayEndingCutscene, which returns to the
        // menu through EndCutscene.
        Save();
        UIAnimator.SetBool("ShowCards", false);
        UIAnimator.SetTrigger("ShowMenu");
        // Clearing a PlayGame trigger that is still pending keeps it from firing later.
        UIAnimator.ResetTrigger("PlayGame");
        State = ModalState.MainMenu;
        BackgroundMusic.PlayTrack("Title");
    }

    public void ShowCredits()
    {
        Credits.SetActive(true);
        Credits.GetComponent<Animation>().Play();
    }

    // ********************************** //
    // *** Play Game State Methods      *** //
    // ********************************** //

    private TextAsset selectIntro()
    {
        // Returns the first intro in array order not yet in IntrosSeen; once all are seen, a
        // random one is picked.
        foreach (var intro in IntroCutscenes)
        {
            if (!SaveData.IntrosSeen.Contains(intro.name))
            {
                // The intro is marked seen as soon as it is selected, and the change reaches disk
                // on the next Save.
                SaveData.UpdateWithIntroSeen(intro.name);
                return intro;
            }
        }
        return IntroCutscenes[Random.Range(0, IntroCutscenes.Length)];
    }

    public void Save()
    {
        using (StreamWriter writer = new StreamWriter(Application.persistentDataPath + "/claw_on_claw.json"))
        {
            // Rewrites the whole file with the current SaveData as JSON.
            writer.Write(JsonUtility.ToJson(SaveData));
        }
    }

    public void Load()
    {
        try
        {
            string filePath = Application.persistentDataPath + "/claw_on_claw.json";
            if (File.Exists(filePath))
            {
                using (StreamReader reader = new StreamReader(filePath))
                {
                    // Any exception while reading or parsing is caught below and falls through to
                    // fresh defaults.
                    SaveData = JsonUtility.FromJson<SaveData>(reader.ReadToEnd());
                    return;
                }
            }
        }
        catch
        {
            Debug.Log("Error reading save file!");
        }
            
        // Reached when no save file exists or reading it failed.
        SaveData = new SaveData();
    }

    public void DeleteAllSaveData()
    {
        // Resets settings such as volumes and text speed along with progress, and writes the file
        // straight away.
        SaveData = new SaveData();
        Save();
    }

    public void PlayGame()
    {
        // Does nothing when no claw machine is assigned.
        if (CurrentClawMachine)
        {
            CurrentClawMachine.ResetMachine();
            prizesWonThisRound = new List<string>();
            priorityPrize = null;
            majorPrizesWonThisRound = 0;
            TokenTray.Reset();
            UIAnimator.ResetTrigger("ShowMenu");
            UIAnimator.SetTrigger("PlayGame");

            TextAsset intro = selectIntro();
            // The callback given to the reader fades the UI back in and resumes crane play via
            // EndCutscene.
            DialogueReader.Play(() => {
                FadeIn();
                EndCutscene(ModalState.PlayCrane); 
            }, intro);
            // Set after Play starts; the setter makes the DialogueReader object visible.
            State = ModalState.Cutscene;

            BackgroundMusic.Stop(1f);
            BackgroundNoise.PlayTrack("Crowd");
        }
    }

    /// <summary>
    /// With no argument the reader keeps whatever Script it already has.
    /// </summary>
    public void DebugCutscene(TextAsset cutscene = null)
    {
        if (cutscene)
        {
            DialogueReader.Script = cutscene;
        }
        BackgroundMusic.Stop(1f);
        DialogueReader.Play();
        State = ModalState.Cutscene;
        HideUI(ModalState.MainMenu);
    }

    public void PlayPrizeReaction(PrizeParent prize)
    {
        TextAsset reaction = prize.GetWinDialogue();
        // A prize without win dialogue plays nothing and leaves State unchanged.
        if (reaction != null)
        {
            // A ring-box reaction is played as the transition part of an ending cutscene followed
            // by credits, instead of returning to the prize popup.
            if (prize.IsRingBox)
            {
                PlayEndingCutscene(CutsceneFlags.ShowCredits, reaction);
            }
            else
            {
                DialogueReader.Play(() => { EndCutscene(ModalState.PrizePopup); }, reaction);
            }
            State = ModalState.Cutscene;
        }
    }

    /// <summary>
    /// Order of choice: an ending that qualifies on the ring box alone, then the first qualifying
    /// ending not in EndingsSeen, then a random qualifying seen ending, else null.
    /// </summary>
    private EndingCutscene getEndingCutscene()
    {
        if (priorityPrize != null)
        {
            var prizes = new List<string>();
            prizes.Add(priorityPrize);
            // Any ending with an empty QualifyingItems array also qualifies here, so array order
            // decides between it and a ring-box ending.
            foreach (var ending in EndingCutscenes)
            {
                if (ending.Qualifies(prizes))
                {
                    return ending;
                }
            }
        }

        List<EndingCutscene> seenEndings = new List<EndingCutscene>();
        foreach (var ending in EndingCutscenes)
        {
            if (!ending.Qualifies(prizesWonThisRound))
            {
                continue;
            }
            else if (!SaveData.EndingsSeen.Contains(ending.Name))
            {
                return ending;
            }
            else
            {
                seenEndings.Add(ending);
            }
        }

        if (seenEndings.Count > 0)
        {
            return seenEndings[Random.Range(0, seenEndings.Count)];
        }

        return null;
    }

    public void PlayEndingCutscene(CutsceneFlags flags = CutsceneFlags.None, TextAsset transCutscene = null)
    {
        BackgroundNoise.Stop(1f);
        var cutscenes = new List<TextAsset>();
        if (transCutscene == null)
        {
            int targetThreshold = -1;
            bool showRetiring = flags == CutsceneFlags.Retire;
            foreach (var trans in EndingTransitions)
            {
                // Keeps the highest MinBigItems not above the round's major prize count with a
                // matching Retired flag; with thresholds 0, 2 and 4 and 3 major prizes, 0 is
                // taken, then 2, and 4 fails, so 2 wins, and equal thresholds keep the earliest
                // entry.
                if (trans.MinBigItems > targetThreshold && majorPrizesWonThisRound >= trans.MinBigItems &&
                    trans.Retired == showRetiring)
                {
                    targetThreshold = trans.MinBigItems;
                    transCutscene = trans.Script;
                }
            }
        }

        // A null transition, from no match or none passed, is skipped, so the list may hold only
        // the ending or nothing.
        if (transCutscene)
        {
            cutscenes.Add(transCutscene);
        }

        EndingCutscene ending = getEndingCutscene();
        string endingName = null;
        if (ending != null)
        {
            cutscenes.Add(ending.Script);
            endingName = ending.Name;
        }
        // Progress is recorded in memory before playback; it reaches disk when the callback's
        // return to the main menu calls Save.
        SaveData.UpdateWithPlayData(prizesWonThisRound, endingName);
        
        DialogueReader.Play(() => 
        {
            PrizePopup.Reset();
            UIAnimator.SetTrigger("ClosePrize");
            UIAnimator.ResetTrigger("ShowPrize");
            // Credits are activated before EndCutscene shows the main menu, and their animation is
            // started only after it.
            if(flags == CutsceneFlags.ShowCredits)
            {
                Credits.SetActive(true);
            }
            FadeIn();
            EndCutscene(ModalState.MainMenu);
            if (flags == CutsceneFlags.ShowCredits)
            {
                Credits.GetComponent<Animation>().Play();
            }
        }, cutscenes.ToArray());
        State = ModalState.Cutscene;
    }

    public void EndCutscene(ModalState stateToResume)
    {
        HideUI(ModalState.Cutscene);
        // Returning to the main menu goes through ShowMainMenu so the game is saved and the title
        // music restarts.
        if (stateToResume == ModalState.MainMenu)
        {
            ShowMainMenu();
        }
        else
        {
            State = stateToResume;
        }
    }

    public void ShowPrize(PrizeParent prize)
    {
        // Only major prizes count toward endings and transition thresholds.
        if (prize.MajorPrize)
        {
            prizesWonThisRound.Add(prize.PrizeName);
            ++majorPrizesWonThisRound;
        }

        // The ring box becomes the priority prize whether or not it is also a major prize.
        if (prize.IsRingBox)
        {
            priorityPrize = prize.PrizeName;
        }

        PrizePopup.AssignPrize(prize);

        // A prize won while the popup is already open only replaces its content; the show
        // animation is not retriggered.
        if (State != ModalState.PrizePopup)
        {
            UIAnimator.SetTrigger("ShowPrize");
            UIAnimator.ResetTrigger("ClosePrize");
            State = ModalState.PrizePopup;
        }
    }
    public void ClosePrize()
    {
        UIAnimator.SetTrigger("ClosePrize");
        UIAnimator.ResetTrigger("ShowPrize");
        State = ModalState.PlayCrane;
    }

    /// <summary>
    /// Only activates the object for the given state; nothing else is deactivated, and Unknown does
    /// nothing.
    /// </summary>
    public void ShowUI(ModalState state)
    {
        if (state == ModalState.MainMenu)
        {
            MainMenu.SetActive(true);
        }
        else if (state == ModalState.PlayCrane)
        {
            ClawMachineUI.gameObject.SetActive(true);
        }
        else if (state == ModalState.PrizePopup)
        {
            PrizePopup.gameObject.SetActive(true);
        }
        else if (state == ModalState.Cutscene)
        {
            DialogueReader.gameObject.SetActive(true);
        }
    }

    public void HideUI(ModalState state)
    {
        if (state == ModalState.MainMenu)
        {
            MainMenu.SetActive(false);
        }
        else if (state == ModalState.PlayCrane)
        {
            ClawMachineUI.gameObject.SetActive(false);
        }
        else if (state == ModalState.Cutscene)
        {
            DialogueReader.gameObject.SetActive(false);
        }
        else if (state == ModalState.PrizePopup)
        {
            PrizePopup.gameObject.SetActive(false);
            // Hiding the popup also dismisses the prize it holds.
            PrizePopup.DismissPrize();
        }
    }

    public bool MenuShowing
    {
        get {
            // activeInHierarchy is false when any parent of MainMenu is inactive, even if MainMenu
            // itself is active.
            return MainMenu.activeInHierarchy;
        }
    }

    public void ExitGame()
    {
        Save();
        Application.Quit();
    }

    public ModalState State 
    { 
        get { 
            return state_; 
        } 
        set { 
            // Every assignment calls ShowUI, even for an unchanged value, and never hides the
            // previous state's UI.
            state_ = value;
            ShowUI(state_);
        } 
    }
}
