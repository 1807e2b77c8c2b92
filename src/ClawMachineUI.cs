/*
 * Merges on-screen buttons and keyboard or axis input into four direction flags and a grab flag
 * that other code polls. Press and release listeners set the UI half of each flag. They are
 * attached to the EventTrigger entries in Start and detached in OnDestroy. Update resamples the
 * key half every frame. The direction getters OR the two halves together and remap them by the
 * camera's Lean value, so the controls follow the view when it is turned sideways. DirectControl
 * swaps the grab button for the two claw sliders.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ClawMachineUI : MonoBehaviour
{
  /// <summary>
  /// Start needs at least two entries in each trigger list: index 1 receives the press listener and
  /// index 0 the release listener, so the entry order set up on the component decides which is
  /// which.
  /// </summary>
  public EventTrigger UpUiButton;
  public EventTrigger LeftUiButton;
  public EventTrigger RightUiButton;
  public EventTrigger DownUiButton;
  public EventTrigger GrabUiButton;
  public Slider ClawExtendSlider;
  public Slider ClawCloseSlider;
  public Button RetireButton;
  /// <summary>
  /// Only its Lean value is read, to choose the direction mapping.
  /// </summary>
  public CameraAnimationCallbacks Camera;

  /// <summary>
  /// Written only by the trigger listeners, so a button stays held until its release entry fires.
  /// </summary>
  private bool upUi, downUi, leftUi, rightUi;
  /// <summary>
  /// Overwritten every Update from the raw input axes.
  /// </summary>
  private bool upKey, downKey, leftKey, rightKey;
  private bool grabUi, grabKey;

  /// <summary>
  /// Kept in fields so that OnDestroy can pass the same delegate instances to RemoveListener.
  /// </summary>
  private UnityAction<BaseEventData> buttonUpPressed_, buttonDownPressed_, buttonLeftPressed_, buttonRightPressed_, buttonUpReleased_, buttonDownReleased_, buttonLeftReleased_, buttonRightReleased_, buttonGrabPressed_, buttonGrabReleased_;

  public bool Up
  {
    get
    {
      // A Lean above 0.5 rotates the mapping a quarter turn and a Lean below -0.5 turns it the
      // other way. For example, at Lean 0.7 holding the right key makes Up true. Between -0.5 and
      // 0.5 the inputs pass through unchanged.
      if (Camera.Lean > 0.5f) return rightUi || rightKey;
      if (Camera.Lean < -0.5f) return leftUi || leftKey;
      return upUi || upKey;
    }
  }
  public bool Down
  {
    get
    {
      if (Camera.Lean > 0.5f) return leftUi || leftKey;
      if (Camera.Lean < -0.5f) return rightUi || rightKey;
      return downUi || downKey;
    }
  }
  public bool Left
  {
    get
    {
      if (Camera.Lean > 0.5f) return upUi || upKey;
      if (Camera.Lean < -0.5f) return downUi || downKey;
      return leftUi || leftKey;
    }
  }
  public bool Right
  {
    get
    {
      if (Camera.Lean > 0.5f) return downUi || downKey;
      if (Camera.Lean < -0.5f) return upUi || upKey;
      return rightUi || rightKey;
    }
  }
  /// <summary>
  /// Grab is never remapped by Lean.
  /// </summary>
  public bool Grab => grabUi || grabKey;

  void Start()
  {
    buttonUpPressed_ = (e) =>
    {
      upUi = true;
    };
    buttonDownPressed_ = (e) =>
    {
      downUi = true;
    };
    buttonLeftPressed_ = (e) =>
    {
      leftUi = true;
    };
    buttonRightPressed_ = (e) =>
    {
      rightUi = true;
    };
    buttonGrabPressed_ = (e) =>
    {
      grabUi = true;
    };
    buttonUpReleased_ = (e) =>
    {
      upUi = false;
    };
    buttonDownReleased_ = (e) =>
    {
      downUi = false;
    };
    buttonLeftReleased_ = (e) =>
    {
      leftUi = false;
    };
    buttonRightReleased_ = (e) =>
    {
      rightUi = false;
    };
    buttonGrabReleased_ = (e) =>
    {
      grabUi = false;
    };
    // Press listeners go on entry 1 of each trigger.
    UpUiButton.triggers[1].callback.AddListener(buttonUpPressed_);
    DownUiButton.triggers[1].callback.AddListener(buttonDownPressed_);
    LeftUiButton.triggers[1].callback.AddListener(buttonLeftPressed_);
    RightUiButton.triggers[1].callback.AddListener(buttonRightPressed_);
    GrabUiButton.triggers[1].callback.AddListener(buttonGrabPressed_);
    // Release listeners go on entry 0.
    UpUiButton.triggers[0].callback.AddListener(buttonUpReleased_);
    DownUiButton.triggers[0].callback.AddListener(buttonDownReleased_);
    LeftUiButton.triggers[0].callback.AddListener(buttonLeftReleased_);
    RightUiButton.triggers[0].callback.AddListener(buttonRightReleased_);
    GrabUiButton.triggers[0].callback.AddListener(buttonGrabReleased_);

    // Starts in button mode, with the grab button shown and both claw sliders hidden.
    DirectControl = false;
  }

  void Update()
  {
    // A dead zone of 0.1 on the raw axis: a value of -1 sets leftKey, and values from -0.1 to 0.1
    // set neither direction.
    leftKey = Input.GetAxisRaw("Horizontal") < -0.1f;
    rightKey = Input.GetAxisRaw("Horizontal") > 0.1f;
    upKey = Input.GetAxisRaw("Vertical") > 0.1f;
    downKey = Input.GetAxisRaw("Vertical") < -0.1f;
    grabKey = Input.GetButton("Grab");
  }

  public bool DirectControl
  {
    // No separate field holds this value; it is read back from the grab button's active state, so
    // anything else that toggles that object changes it too.
    get => !GrabUiButton.gameObject.activeSelf;
    set
    {
      GrabUiButton.gameObject.SetActive(!value);
      ClawExtendSlider.gameObject.SetActive(value);
      ClawCloseSlider.gameObject.SetActive(value);
    }
  }

  void OnDestroy()
  {
    UpUiButton.triggers[1].callback.RemoveListener(buttonUpPressed_);
    DownUiButton.triggers[1].callback.RemoveListener(buttonDownPressed_);
    LeftUiButton.triggers[1].callback.RemoveListener(buttonLeftPressed_);
    RightUiButton.triggers[1].callback.RemoveListener(buttonRightPressed_);
    GrabUiButton.triggers[1].callback.RemoveListener(buttonGrabPressed_);
    UpUiButton.triggers[0].callback.RemoveListener(buttonUpReleased_);
    DownUiButton.triggers[0].callback.RemoveListener(buttonDownReleased_);
    LeftUiButton.triggers[0].callback.RemoveListener(buttonLeftReleased_);
    RightUiButton.triggers[0].callback.RemoveListener(buttonRightReleased_);
    GrabUiButton.triggers[0].callback.RemoveListener(buttonGrabReleased_);
  }
}
