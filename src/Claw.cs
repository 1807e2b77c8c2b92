/*
 * Simulates a claw on a jointed cable. Each physics step moves the anchor toward a clamped target
 * position, eases the cable extension toward a 0–1 target, widens the joint angle limits as the
 * cable extends, and drives the finger hinge springs from Grab. The same step runs a state machine
 * that sequences lowering, grabbing, homing, releasing and resetting; DoGrab, DoReturnHome,
 * DoRelease and DoReset only set the starting state. Callers watch State and wait for Idle, where
 * each sequence ends. MoveRel lets player input push the target, and Update redraws the cable line
 * between the two cable bodies.
 */
using UnityEngine;

public class Claw : MonoBehaviour
{

    public enum ModalState
    {
        Idle,
        LowerForGrab,
        WaitForGrab,
        Grab,
        WaitAfterGrab,
        FinishGrab,
        HomeY,
        HomeXZ,
        WaitAfterHome,
        ReleaseItem,
        Reset
    }

    // Movement
    public Vector3 TargetPos; // Target position to move to
    public float TargetExtension; // Between 0 and 1, relative length of Y cable
    public float MaxXZVeloxity = 0.005f; // Rate of change of position over X and Z
    public float MaxYVeloxity = 0.005f; // Rate of change of position over Y
    public float Grab; // 0=open, 1=closed
    public Vector3 MinPos; // The min allowed for TargetPos
    public Vector3 MaxPos; // The max allowed for TargetPos

    public Vector3 HomePos; // The position the claw returns to after a grab

    public Rigidbody Anchor; // Anchor for the cable
    public Rigidbody CableUpper; // Upper segment of cable
    public Rigidbody CableLower; // Lower segment of cable
    public Rigidbody Hand; // Claw "hand" segment
    public LineRenderer CableGraphic;

    public HingeJoint[] FingerUpper; // Upper sections of the claw fingers
    public float JointUnlockExtension = 0.3f; // Up to this extension, the cable and hand rotation limits open up gradually
    public float MaxExtension = 1; // Maximum distance between Anchor and CableLower
    public float GrabCloseAngle = 45; // The "closed" angle of the grabber (this corresponds to Grab = 1)

    public GameObject[] Struts; // knuckle hider struts
    public AudioSource MotorNoise;
    public AudioSource ClawOpen;
    public AudioSource ExtendNoise;

    public ModalState State { get; private set; }

    /// <summary>
    /// Eased toward TargetExtension each physics step and scaled by MaxExtension into the cable
    /// joint's linear limit.
    /// </summary>
    private float currentExtension_;

    private ConfigurableJoint cableJoint_;
    private ConfigurableJoint handJoint_;

    /// <summary>
    /// Counts down in physics time: 0.5 s after lowering and after closing, 1 s after homing.
    /// </summary>
    private float waitTimer_; // Timer for any waits in the grab procedure

    /// <summary>
    /// Movement flags from the previous step, compared with the new ones so motor and extend sounds
    /// start and stop only when movement changes.
    /// </summary>
    private bool movingXZ_;
    private bool movingY_;

    private Quaternion[] strutNeutralAngle;

    public readonly float GripStrengthWeak = 15;
    public readonly float GripStrengthNormal = 30;
    public readonly float GripStrengthStrong = 90;

    private void Start()
    {
        cableJoint_ = CableLower.GetComponent<ConfigurableJoint>();
        handJoint_ = Hand.GetComponent<ConfigurableJoint>();
        currentExtension_ = getCurrentExtension();
        TargetExtension = currentExtension_;
        // Aiming at the anchor's own position and the current extension means nothing moves until
        // a target changes.
        TargetPos = this.Anchor.transform.position;
        this.State = ModalState.Idle;
        strutNeutralAngle = new Quaternion[Struts.Length];
        for (int i=0; i < Struts.Length; ++i)
        {
            strutNeutralAngle[i] = Struts[i].transform.localRotation;
        }
    }

    public float GripStrength
    {
        // Reads the first finger only; the setter writes every finger, so they match after a set.
        get { return FingerUpper[0].spring.spring; }
        set
        {
            foreach (var finger in FingerUpper)
            {
                // JointSpring is a struct, so it is copied, edited and assigned back for the joint
                // to see the change.
                JointSpring spring = finger.spring;
                spring.spring = value;
                finger.spring = spring;
            }
        }
    }

    private float getCurrentExtension()
    {
        return Vector3.Distance(this.cableJoint_.transform.position, this.Anchor.transform.position);
    }

    private void FixedUpdate()
    {
        if (this.State == ModalState.LowerForGrab)
        {
            TargetExtension = Mathf.MoveTowards(TargetExtension, 1, this.MaxYVeloxity * Time.fixedDeltaTime);
            // MoveTowards lands exactly on its target, so these equality checks are reached; the
            // current extension trails the target at the same speed.
            if (this.currentExtension_ == 1)
            {
                this.State = ModalState.WaitForGrab;
                this.waitTimer_ = 0.5f;
            }
        }
        else if (this.State == ModalState.WaitForGrab)
        {
            this.waitTimer_ = Mathf.MoveTowards(this.waitTimer_, 0, Time.fixedDeltaTime);
            if (this.waitTimer_ == 0)
            {
                this.State = ModalState.Grab;
            }
        }
        else if (this.State == ModalState.Grab)
        {
            // At 3.333 per second the fingers go from open to closed in about 0.3 s, e.g. 15 steps
            // of 0.02 s.
            this.Grab = Mathf.MoveTowards(this.Grab, 1, 3.333f * Time.fixedDeltaTime);
            if (this.Grab == 1)
            {
                this.State = ModalState.WaitAfterGrab;
                this.waitTimer_ = 0.5f;
            }
        }
        else if (this.State == ModalState.WaitAfterGrab)
        {
            this.waitTimer_ = Mathf.MoveTowards(this.waitTimer_, 0, Time.fixedDeltaTime);
            if (this.waitTimer_ == 0)
            {
                this.State = ModalState.Idle;
            }
        }
        else if (this.State == ModalState.FinishGrab)
        {
            this.Grab = Mathf.MoveTowards(this.Grab, 1, 3.333f * Time.fixedDeltaTime);
            // Ensures the claw is fully closed before HomeY raises it and HomeXZ carries it home.
            if (this.Grab == 1)
            {
                this.State = ModalState.HomeY;
            }
        }
        else if (this.State == ModalState.HomeY)
        {
            TargetExtension = Mathf.MoveTowards(TargetExtension, 0, MaxYVeloxity * Time.fixedDeltaTime);
            if (this.currentExtension_ == 0)
            {
                this.State = ModalState.HomeXZ;
            }
        }
        else if (this.State == ModalState.HomeXZ)
        {
            TargetPos = Vector3.MoveTowards(TargetPos, HomePos, MaxXZVeloxity * Time.fixedDeltaTime);
            // Vector3 equality in Unity is approximate, so this ends once the anchor is within a
            // tiny distance of HomePos.
            if (this.Anchor.transform.position == HomePos)
            {
                this.State = ModalState.WaitAfterHome;
                this.waitTimer_ = 1.0f;
            }
        }
        else if (this.State == ModalState.WaitAfterHome)
        {
            this.waitTimer_ = Mathf.MoveTowards(this.waitTimer_, 0, Time.fixedDeltaTime);
            if (this.waitTimer_ == 0)
            {
                this.State = ModalState.Idle;
            }
        }
        else if (this.State == ModalState.ReleaseItem)
        {
            // The open sound plays once, on the first step while the claw is still fully closed.
            if (this.Grab == 1)
            {
                this.ClawOpen.Play();
            }
            this.Grab = Mathf.MoveTowards(this.Grab, 0, 3.333f * Time.fixedDeltaTime);
            if (this.Grab == 0)
            {
                this.State = ModalState.Idle;
            }
        }
        else if (this.State == ModalState.Reset)
        {
            // Reset raises, opens and homes the claw at the same time, and it waits for all three
            // before going Idle.
            TargetExtension = Mathf.MoveTowards(TargetExtension, 0, MaxYVeloxity * Time.fixedDeltaTime);
            this.Grab = Mathf.MoveTowards(this.Grab, 0, 3.333f * Time.fixedDeltaTime);
            this.TargetPos = Vector3.MoveTowards(this.TargetPos, this.HomePos, this.MaxXZVeloxity * Time.fixedDeltaTime);
            if (this.Anchor.transform.position == this.HomePos && this.Grab == 0 && this.currentExtension_ == 0)
            {
                this.State = ModalState.Idle;
            }
        }
        // Clamping runs after the state step, so neither the states, nor MoveRel, nor direct
        // writes can push the targets past MinPos/MaxPos or out of 0–1.
        TargetPos = new Vector3(Mathf.Clamp(TargetPos.x, MinPos.x, MaxPos.x), Mathf.Clamp(TargetPos.y, MinPos.y, MaxPos.y), Mathf.Clamp(TargetPos.z, MinPos.z, MaxPos.z));
        TargetExtension = Mathf.Clamp(TargetExtension, 0, 1);
        var movingXZ = this.Anchor.transform.position != TargetPos;
        var moveY = this.currentExtension_ != TargetExtension;
        // Anchor and extension each move at most their max velocity times the step, e.g. 0.005 ×
        // 0.02 = 0.0001 per step.
        this.Anchor.transform.position = Vector3.MoveTowards(this.Anchor.transform.position, TargetPos, this.MaxXZVeloxity * Time.fixedDeltaTime);
        this.currentExtension_ = Mathf.MoveTowards(this.currentExtension_, TargetExtension, this.MaxYVeloxity * Time.fixedDeltaTime);
        // During Reset the flags are left as they were, so sounds neither start nor stop there.
        if (this.State != ModalState.Reset)
        {
            if (!this.movingXZ_ && movingXZ)
            {
                this.MotorNoise.Play();
            }
            else if (this.movingXZ_ && !movingXZ)
            {
                this.MotorNoise.Stop();
            }
            this.movingXZ_ = movingXZ;
            if (!this.movingY_ && moveY)
            {
                this.ExtendNoise.Play();
            }
            else if (this.movingY_ && !moveY)
            {
                this.ExtendNoise.Stop();
            }
            this.movingY_ = moveY;
        }
        SoftJointLimit limit = cableJoint_.linearLimit;
        limit.limit = currentExtension_ * MaxExtension;
        cableJoint_.linearLimit = limit;

        // t runs from 0 to 1 as extension goes from 0 to JointUnlockExtension; at 0.15 with the
        // default 0.3, t = 0.5 gives X limits of ±90.5 and Y/Z limits of 45.5 degrees.
        var t = Mathf.InverseLerp(0, this.JointUnlockExtension, this.currentExtension_);
        SoftJointLimit xHigh = cableJoint_.highAngularXLimit;
        SoftJointLimit xLow = cableJoint_.lowAngularXLimit;
        SoftJointLimit yHigh = cableJoint_.angularYLimit;
        SoftJointLimit zHigh = cableJoint_.angularZLimit;

        xHigh.limit = Mathf.Lerp(1, 180, t);
        xLow.limit = Mathf.Lerp(-1, -180, t);
        yHigh.limit = Mathf.Lerp(1, 90, t);
        zHigh.limit = Mathf.Lerp(1, 90, t);

        cableJoint_.highAngularXLimit = xHigh;
        cableJoint_.lowAngularXLimit = xLow;
        cableJoint_.angularYLimit = yHigh;
        cableJoint_.angularZLimit = zHigh;

        handJoint_.highAngularXLimit = xHigh;
        handJoint_.lowAngularXLimit = xLow;
        handJoint_.angularYLimit = yHigh;
        handJoint_.angularZLimit = zHigh;

        // Keeps all four bodies awake so that anchor moves and limit changes take effect at once.
        Anchor.WakeUp();
        CableUpper.WakeUp();
        CableLower.WakeUp();
        Hand.WakeUp();

        // Every finger gets a copy of finger 0's spring with the target angle set, e.g. Grab 0.5
        // with 45 degrees gives 22.5.
        JointSpring fingerSpring = FingerUpper[0].spring;
        fingerSpring.targetPosition = Mathf.Lerp(0, this.GrabCloseAngle, this.Grab);
        foreach (var finger in FingerUpper)
        {
            finger.spring = fingerSpring;
        }
    }


    private void Update()
    {
        this.CableGraphic.SetPosition(0, this.CableUpper.transform.localPosition);
        this.CableGraphic.SetPosition(1, this.CableLower.transform.localPosition);
    }

    public void DoGrab()
    {
        // A claw already closed at least halfway closes in place instead of lowering first.
        if (this.Grab < 0.5f)
        {
            this.State = ModalState.LowerForGrab;
        }
        else
        {
            this.State = ModalState.Grab;
        }
    }

    public void DoRelease()
    {
        this.State = ModalState.ReleaseItem;
    }

    public void DoReturnHome()
    {
        this.State = ModalState.FinishGrab;
    }

    public void DoReset()
    {
        this.State = ModalState.Reset;
    }

    /// <summary>
    /// Returns the target for one axis. Moving forward, it keeps whichever is further, current +
    /// delta or the old target, so repeated input keeps the target one step ahead without pulling
    /// back a farther target. E.g. delta 0.02 with current 2 turns target 2.01 into 2.02, but
    /// target 2.05 stays. A zero delta keeps the target.
    /// </summary>
    private float deltaStep(float delta, float current, float existingTarget)
    {
        if (delta > 0)
        {
            return Mathf.Max(existingTarget, current + delta);
        }
        if (delta < 0)
        {
            return Mathf.Min(existingTarget, current + delta);
        }
        return existingTarget;
    }

    public void MoveRel(Vector3 d)
    {
        Vector3 current = this.Anchor.transform.position;
        TargetPos = new Vector3(deltaStep(d.x, current.x, TargetPos.x),
                                deltaStep(d.y, current.y, TargetPos.y),
                                deltaStep(d.z, current.z, TargetPos.z));
    }
}
