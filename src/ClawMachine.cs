/*
 * Runs the claw game. It waits for crane play to begin and plays an intro. A token then starts a
 * timed round, in which UI buttons push the claw's target and a grab sends the claw down. After
 * the grab it asks the claw to return home and release. The round ends when the detector reports a
 * prize or when the countdown runs out. Countdown is one shared timer whose meaning depends on the
 * state: play time, the grab and return limits, or the wait for a prize to drop. Setting State
 * also updates shared UI, the laser and grip strength.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ClawMachine : MonoBehaviour
{
    public enum ModalState
    {
        Init,
        Intro,
        Idle,
        Play,
        WaitForClawGrab,
        WaitForClawReturn,
        WaitForPrize,
        WaitForResults,
        OutOfCredits,
        Retired
    }

    // Player
    public float InputXZStep = 0.02f;
    public float PlayTime = 30;

    public float ClawWaitTime = 10; // how long to wait for the grab
    public float PrizeWaitTime = 2.5f; // how long to wait for the prize to drop

    public AudioClip GrabSFX;
    public AudioClip WinSFX;
    public AudioClip LoseSFX;
    // References
    public Claw Claw;
    public StickMovement Stick;
    public PrizeDetector Detector;
    public MachineContentsGen ContentsGen;
    public LaserAimAssist Laser;

    public TextMeshProUGUI Display;

    private ClawMachineUI clawUI; // The default UI for the claw machine instance
    private AudioSource SFXEmitter;

    // Tracking vars
    public ModalState State
    {
        get { return state_; }
        private set
        {
            // Every assignment, even to the current value, refreshes the UI animator flags; Idle
            // and OutOfCredits both count as Idle for them.
            GameManager.Global.UIAnimator.SetBool("Play", value == ModalState.Play);
            GameManager.Global.UIAnimator.SetBool("Idle", value == ModalState.Idle || value == ModalState.OutOfCredits);

            // The retire button is offered only between rounds, in Idle.
            if (value == ModalState.Idle)
            {
                GameManager.Global.TokenTray.RedoLayout();
                this.clawUI.RetireButton.gameObject.SetActive(true);
            }
            else
            {
                this.clawUI.RetireButton.gameObject.SetActive(false);
            }

            // Entering Idle or Init undoes token effects: the laser goes off, direct control goes
            // off and grip returns to normal.
            if (value == ModalState.Idle || value == ModalState.Init)
            {
                this.Laser.gameObject.SetActive(false);
                this.clawUI.DirectControl = false;
                this.Claw.GripStrength = this.Claw.GripStrengthNormal;
            }
            state_ = value;
        }
    }

    private ModalState state_;
    public float Countdown { get; private set; } // Amount of time left before grab

    private TokenEffect currentTokenEffect;

    private UnityEngine.Events.UnityAction retireButtonPressed;

    /// <summary>
    /// Play through WaitForResults accept a prize, so one landing during the grab or drop still
    /// wins, while Init, Intro and Idle ignore it.
    /// </summary>
    public bool CanWinPrize(ModalState state)
    {
        return state == ModalState.Play
            || state == ModalState.WaitForClawGrab
            || state == ModalState.WaitForClawReturn
            || state == ModalState.WaitForPrize
            || state == ModalState.WaitForResults;
    }

    void Start()
    {
        GameManager.Global.CurrentClawMachine = this;
        this.SFXEmitter = this.GetComponent<AudioSource>();
        this.clawUI = GameManager.Global.ClawMachineUI;
        this.Display.text = "--";

        // Kept in a field so OnDestroy can remove the same delegate.
        this.retireButtonPressed = () =>
        {
            GameManager.Global.PlayEndingCutscene(CutsceneFlags.Retire, null);
            this.State = ModalState.Retired;
        };
        this.clawUI.RetireButton.onClick.AddListener(this.retireButtonPressed);

        Detector.PrizeDetected.AddListener(this.PrizeDetected);
    }

    // Update is called once per frame
    void Update()
    {
        // Counts down in every state, but the zero check acts only in Play and the three wait
        // states.
        Countdown = Mathf.MoveTowards(Countdown, 0, Time.deltaTime);
        if (Countdown == 0)
        {
            if (State == ModalState.Play)
            {
                TimeUp();
            }
            else if (State == ModalState.WaitForClawGrab || State == ModalState.WaitForClawReturn)
            {
                ClawJammed();
            }
            else if (State == ModalState.WaitForPrize)
            {
                PrizeTimeout();
            }
        }
        if (State == ModalState.Init)
        {
            if (GameManager.Global.State == GameManager.ModalState.PlayCrane)
            {
                GameManager.Global.MainCamera.StartIntro();
                ContentsGen.GenerateAnimated();
                State = ModalState.Intro;
            }
        }
        else if (State == ModalState.Intro)
        {
            // Intro ends once the claw has finished its reset and the camera's base layer is in
            // its "Idle" state.
            if (this.Claw.State == Claw.ModalState.Idle)
            {
                // Wait for the camera intro animation to finish
                if (GameManager.Global.MainCamera.Animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                {
                    State = ModalState.Idle;
                }
            }
        }
        else if (State == ModalState.Play)
        {
            // "{0:0}" shows whole seconds, e.g. 12.6 displays as 13.
            this.Display.text = string.Format("{0:0}", Countdown);

            Stick.Roll = 0;
            Stick.Pitch = 0;
            // Held buttons call MoveRel each frame, so the target stays InputXZStep ahead of the
            // anchor; left and right move along Z, down and up along X.
            if (this.clawUI.Left)
            {
                this.Claw.MoveRel(new Vector3(0, 0, -InputXZStep));
                Stick.Roll = -1;
            }
            if (this.clawUI.Right)
            {
                this.Claw.MoveRel(new Vector3(0, 0, InputXZStep));
                Stick.Roll = 1;
            }
            if (this.clawUI.Down)
            {
                this.Claw.MoveRel(new Vector3(InputXZStep, 0, 0));
                Stick.Pitch = -1;
            }
            if (this.clawUI.Up)
            {
                this.Claw.MoveRel(new Vector3(-InputXZStep, 0, 0));
                Stick.Pitch = 1;
            }
            if (this.clawUI.Grab)
            {
                this.GrabPressed();
            }
            // With direct control the sliders set extension and closing every frame; the claw
            // stays Idle, so its state machine does not overwrite them.
            if (this.currentTokenEffect == TokenEffect.DirectControl)
            {
                this.Claw.TargetExtension = this.clawUI.ClawExtendSlider.value;
                this.Claw.Grab = this.clawUI.ClawCloseSlider.value;
            }
        }
        else if (State == ModalState.WaitForClawGrab)
        {
            // The claw reaches Idle after closing while still lowered, which is when the return
            // trip starts.
            if (this.Claw.State == Claw.ModalState.Idle)
            {
                this.SFXEmitter.PlayOneShot(GrabSFX);
                ClawReturn();
            }
        }
        else if (State == ModalState.WaitForClawReturn)
        {
            if (this.Claw.State == Claw.ModalState.Idle)
            {
                ClawDropPrize();
            }
        }
        else if (State == ModalState.WaitForResults)
        {
            // Waits for the global state to be crane play and for the claw to finish its reset,
            // then chooses Idle or OutOfCredits from the token count.
            if (GameManager.Global.State == GameManager.ModalState.PlayCrane && this.Claw.State == Claw.ModalState.Idle)
            {
                if (GameManager.Global.TokenTray.TokenCount > 0) {
                    State = ModalState.Idle;
                } else {
                    State = ModalState.OutOfCredits;
                }
            }
        }
        else if (State == ModalState.OutOfCredits)
        {
            // Repeats each frame while the global state stays PlayCrane.
            if (GameManager.Global.State == GameManager.ModalState.PlayCrane)
            {
                GameManager.Global.PlayEndingCutscene(CutsceneFlags.None, null);
            }
        }
    }

    /// <summary>
    /// Clears the prize contents and returns to Init, so a new intro runs when crane play starts,
    /// and sends the claw home.
    /// </summary>
    public void ResetMachine()
    {
        this.ContentsGen.Cleanup();
        this.State = ModalState.Init;
        this.Claw.DoReset();
    }

    public bool StartPlay(TokenEffect effect = TokenEffect.Normal)
    {
        if (this.State == ModalState.Idle)
        {
            // One token left selects the "Energetic" track; any other count selects "Simple".
            if (GameManager.Global.TokenTray.TokenCount == 1)
            {
                GameManager.Global.BackgroundMusic.PlayTrack("Energetic", 1.0f);
            }
            else
            {
                GameManager.Global.BackgroundMusic.PlayTrack("Simple", 1.0f);
            }

            State = ModalState.Play;
            Countdown = PlayTime;
            currentTokenEffect = effect;

            if (effect == TokenEffect.Laser)
            {
                this.Laser.gameObject.SetActive(true);
            }
            else if (effect == TokenEffect.DirectControl)
            {
                this.clawUI.DirectControl = true;
                this.clawUI.ClawExtendSlider.value = this.Claw.TargetExtension;
                this.clawUI.ClawCloseSlider.value = this.Claw.Grab;
                this.Claw.GripStrength = this.Claw.GripStrengthStrong;
                // Direct control doubles the round, e.g. 30 s becomes 60 s, and it also sets the
                // strong grip.
                this.Countdown = PlayTime * 2;
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Running out of play time grabs as if the button had been pressed.
    /// </summary>
    private void TimeUp()
    {
        this.GrabPressed();
    }

    private void GrabPressed()
    {
        Display.text = "0";
        // Countdown now limits how long the claw may take to grab before ClawJammed ends the
        // round.
        Countdown = ClawWaitTime;
        State = ModalState.WaitForClawGrab;
        this.Claw.DoGrab();
    }

    private void ClawReturn()
    {
        this.Laser.gameObject.SetActive(false);
        this.Claw.DoReturnHome();
        Countdown = 10; // I mean, if they haven't won a prize by this time something is broken
        State = ModalState.WaitForClawReturn;
    }

    private void ClawDropPrize()
    {
        Display.text = "--";
        // The prize has PrizeWaitTime to reach the detector before the round counts as lost.
        Countdown = PrizeWaitTime;
        this.State = ModalState.WaitForPrize;
        this.Claw.DoRelease();
    }

    public void PrizeDetected(PrizeParent prize)
    {
        if (this.CanWinPrize(State))
        {
            GameManager.Global.BackgroundMusic.Stop(0.5f);
            this.SFXEmitter.PlayOneShot(WinSFX);
            // Reset raises, opens and homes the claw while the prize is shown.
            this.Claw.DoReset();
            State = ModalState.WaitForResults;
            GameManager.Global.ShowPrize(prize);
        }
    }

    void OnDestroy()
    {
        if (this.Detector)
        {
            this.Detector.PrizeDetected.RemoveListener(this.PrizeDetected);
        }

        if (this.clawUI)
        {
            this.clawUI.RetireButton.onClick.RemoveListener(this.retireButtonPressed);
        }

        // Clears the global reference only if no other machine has replaced it.
        if (GameManager.Global.CurrentClawMachine == this) {
            GameManager.Global.CurrentClawMachine = null;
        }
    }

    private void PrizeTimeout()
    {
        GameManager.Global.BackgroundMusic.Stop(0.5f);
        this.SFXEmitter.PlayOneShot(LoseSFX);
        Countdown = 10;

        // The next state depends on tokens left: any returns to Idle, none goes to OutOfCredits.
        if (GameManager.Global.TokenTray.TokenCount > 0)
        {
            State = ModalState.Idle;
        }
        else
        {
            State = ModalState.OutOfCredits;
        }
    }

    private void ClawJammed()
    {
        GameManager.Global.BackgroundMusic.Stop(1.0f);

        if (GameManager.Global.TokenTray.TokenCount > 0)
        {
            State = ModalState.Idle;
        }
        else
        {
            State = ModalState.OutOfCredits;
        }

        // "Err" stays on the display until the next round writes a countdown.
        Countdown = 10;
        Display.text = "Err";
    }
}
