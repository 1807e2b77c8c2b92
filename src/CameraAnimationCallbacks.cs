/*
 * Keeps a three-step camera lean (-1, 0 or 1) set by UI buttons or the "Lean" input axis, and
 * feeds it to the Animator each frame. Lean is forced to 0 and both buttons are disabled while the
 * prize popup is shown. StartPlay switches the global game state to crane play, and StartIntro
 * triggers the intro animation with the lean centred.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraAnimationCallbacks : MonoBehaviour
{
    public Animator Animator;

    public Button LeftButton;
    public Button RightButton;

    public void StartPlay()
    {
        GameManager.Global.State = GameManager.ModalState.PlayCrane;
    }

    public void StartIntro()
    {
        this.Animator.SetTrigger("IntroAnim");
        this.leanOffset = 0;
    }

    /// <summary>
    /// Each click moves one step toward 1 and does nothing once there; LeanLeftClicked mirrors this
    /// toward -1.
    /// </summary>
    public void LeanRightClicked()
    {
        if (leanOffset == -1)
        {
            leanOffset = 0;
        }
        else if (leanOffset == 0)
        {
            leanOffset = 1;
        }
    }

    public void LeanLeftClicked()
    {
        if (leanOffset == 1)
        {
            leanOffset = 0;
        }
        else if (leanOffset == 0)
        {
            leanOffset = -1;
        }
    }

    public float Lean { get {return leanOffset;} }
    private float leanOffset = 0;
    private float debounce = 0;

    void Update()
    {
        if (Input.GetAxisRaw("Lean") > 0.1f && debounce == 0)
        {
            LeanRightClicked();
            debounce = 0.25f;
        }
        else if (Input.GetAxisRaw("Lean") < -0.1f && debounce == 0)
        {
            LeanLeftClicked();
            debounce = 0.25f;
        }
        else
        {
            // While the axis is held, debounce decays here, so a held input repeats a step about
            // every 0.25 s.
            debounce = Mathf.MoveTowards(debounce, 0, Time.deltaTime);
        }
        bool prize_open = GameManager.Global.PrizePopup.gameObject.activeInHierarchy;
        this.RightButton.interactable = leanOffset < 1 && !prize_open;
        this.LeftButton.interactable = leanOffset > -1 && !prize_open;
        if (GameManager.Global.PrizePopup.gameObject.activeInHierarchy)
        {
            Animator.SetFloat("Lean", 0);
            leanOffset = 0;
        }
        else
        {
            Animator.SetFloat("Lean", leanOffset);
        }
    }
}
