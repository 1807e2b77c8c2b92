/*
 * Shows captured prizes one at a time. AssignPrize freezes a prize and queues it, and when no
 * prize is shown Update takes the next one, fills the name and description labels, and moves the
 * prize over one second from where it was to the display spot while spinning it about the vertical
 * axis. When the move ends, the prize's own animation plays once. Successive clicks skip the
 * popup's opening animation, then play the prize reaction, then dismiss the prize if more are
 * queued, and otherwise close the popup.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class PrizePopup : MonoBehaviour, IPointerClickHandler
{
   public Vector3 PrizeDisplayLocation;

   public float PrizeMoveSpeed = 1f;
   public float PrizeRotSpeed = 10f;

   public TextMeshProUGUI PrizeName;
   public TextMeshProUGUI PrizeDesc;

   public Animator Animator;

   /// <summary>
   /// Prizes waiting to be shown; prize_ holds the one currently displayed.
   /// </summary>
   private List<PrizeParent> prizes_ = new List<PrizeParent>();

   private PrizeParent prize_;
   private Vector3 prizeInitialPos_;
   private Quaternion prizeInitialRot_;
   private float rotTarget_;

   private int layerId_;
   private int nameHash_;

   private float zipTimer_ = 0;
   private bool reactedToPrize_ = false;

   private bool animTrig_ = false;

   void Start()
   {
      rotTarget_ = 0;
      layerId_ = Animator.GetLayerIndex("PrizePopup");
      nameHash_ = Animator.StringToHash("PrizePopup");
   }

   void Update()
   {

      if (!prize_ && prizes_.Count > 0)
      {
         prize_ = prizes_[0];
         prizes_.RemoveAt(0);
         var rb = prize_.GetComponentInChildren<Rigidbody>();

         PrizeName.text = prize_.PrizeName;
         PrizeDesc.text = prize_.PrizeDesc;

         // The spin starts at 160 degrees and is wrapped into -180..180 below.
         rotTarget_ = 160.0f;

         // The first child Rigidbody's transform is the one that gets moved, not the prize root.
         prizeInitialPos_ = rb.transform.position;
         prizeInitialRot_ = rb.transform.rotation;
         zipTimer_ = 0f;

         animTrig_ = false;

         reactedToPrize_ = false;
      }

      // Runs from 0 to 1 in one second and blends position and rotation. For example, 0.5 s after
      // pickup the prize is halfway to the display spot.
      zipTimer_ = Mathf.MoveTowards(zipTimer_, 1f, Time.deltaTime);

      rotTarget_ += PrizeRotSpeed * Time.deltaTime;
      // Keeps the angle within -180..180 so it never grows without bound; 185 becomes -175.
      while (rotTarget_ > 180)
      {
         rotTarget_ -= 360;
      }
      while (rotTarget_ < -180)
      {
         rotTarget_ += 360;
      }

      if (prize_)
      {
         var targetLocalRot = Quaternion.AngleAxis(rotTarget_, new Vector3(0, 1, 0))
            * Quaternion.Euler(prize_.DisplayRotOffset);

         var rb = prize_.GetComponentInChildren<Rigidbody>();
         rb.transform.position = Vector3.Lerp(prizeInitialPos_,
            PrizeDisplayLocation + prize_.DisplayPosOffset, zipTimer_);
         rb.transform.rotation = Quaternion.Lerp(prizeInitialRot_,
            targetLocalRot, zipTimer_);

         // MoveTowards lands exactly on 1, and animTrig_ stops this from repeating, so the
         // animation plays once per prize.
         if (zipTimer_ == 1f && !animTrig_)
         {
            animTrig_ = true;
            prize_.PlayAnimation();
         }
      }
   }

   public void AssignPrize(PrizeParent prize)
   {
      if (prize)
      {
         prize.DisablePhysics();
         prizes_.Add(prize);
      }
   }

   public void DismissPrize()
   {
      if (prize_)
      {
         PrizeName.text = "";
         PrizeDesc.text = "";
         PrizeParent.DestroyPrize(prize_.gameObject);
         prize_ = null;
      }
   }

   public void Reset()
   {
      DismissPrize();
      foreach (var prize in prizes_)
      {
         PrizeParent.DestroyPrize(prize.gameObject);
      }
      prizes_.Clear();
   }

   public bool HasPrize { get { return prize_ != null; } }

   public void OnPointerClick(PointerEventData eventData)
   {
      // Clicks act only while the animator's current state on the PrizePopup layer is PrizePopup.
      var state = Animator.GetCurrentAnimatorStateInfo(layerId_);
      if (state.shortNameHash == nameHash_)
      {
         // While the opening animation is still running, a click jumps it to its end.
         if (state.normalizedTime < 1.0)
         {
            Animator.Play(nameHash_, layerId_, 1f);
         }
         else if (prize_ && !reactedToPrize_)
         {
            GameManager.Global.PlayPrizeReaction(prize_);
            reactedToPrize_ = true;
         }
         else if (prizes_.Count > 0)
         {
            DismissPrize();
         }
         else
         {
            GameManager.Global.ClosePrize();
         }
      }
   }
}
