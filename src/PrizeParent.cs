/*
 * Describes a prize: its display text, win dialogue, popup display offsets and an optional set of
 * inner prizes, one of which Start picks at random unless it was preset. Static helpers find the
 * PrizeParent that owns any child object by walking up the hierarchy, and destroy it only once.
 * When the prize is shown, DisablePhysics freezes it, PlayAnimation runs its Animation, and
 * PlayEffect spawns the chosen inner prize and grants tokens through GameManager's token tray.
 */
using UnityEngine;

[System.Serializable]
public class InnerPrize
{
   public GameObject Prefab;
   public TextAsset PostWinConvo;
   public TokenEffect Effect;
}

public class PrizeParent : MonoBehaviour
{
   public string PrizeName;

   [TextArea]
   public string PrizeDesc;

   public TextAsset PostWinConvo;

   public Vector3 DisplayPosOffset;
   public Vector3 DisplayRotOffset;

   public bool MajorPrize;
   public bool IsRingBox;

   public GameObject InnerPrizeParent;
   public InnerPrize[] InnerPrizes;
   public GameObject[] DisableWithPhysics;

   /// <summary>
   /// -1 means nothing is chosen yet; Start keeps any other value set beforehand.
   /// </summary>
   public int InnerPrizeSelection = -1;

   /// <summary>
   /// Guards DestroyPrize, so a prize reached through several child objects is destroyed only once.
   /// </summary>
   private bool destroyed = false;

   // Start is called before the first frame update
   void Start()
   {

      if (InnerPrizeSelection == -1 && InnerPrizes.Length > 0)
      {
         // Integer Random.Range excludes the upper bound, so 3 inner prizes give 0, 1 or 2.
         InnerPrizeSelection = Random.Range(0, InnerPrizes.Length);
      }
   }

   public static void DestroyPrize(GameObject obj)
   {
      var prizeParent = GetPrizeParent(obj);
      if (prizeParent && !prizeParent.destroyed)
      {
         prizeParent.destroyed = true;
         Destroy(prizeParent.gameObject);
      }
   }

   public static PrizeParent GetPrizeParent(GameObject obj)
   {
      var parent = obj.GetComponent<PrizeParent>();

      if (parent)
      {
         return parent;
      }

      // Recurses up to the root and returns null if no ancestor has a PrizeParent.
      if (obj.transform.parent && obj.transform.parent.gameObject)
      {
         return GetPrizeParent(obj.transform.parent.gameObject);
      }

      return null;
   }

   public TextAsset GetWinDialogue()
   {
      // The inner prize's dialogue is used only when the selection is in range and
      // InnerPrizeParent is set; otherwise the prize's own dialogue is used.
      if (InnerPrizeSelection >= 0 && InnerPrizeSelection < InnerPrizes.Length
         && InnerPrizeParent)
      {
         return InnerPrizes[InnerPrizeSelection].PostWinConvo;
      }
      return PostWinConvo;
   }

   public void DisablePhysics()
   {
      var colliders = GetComponentsInChildren<Collider>();
      var rbs = GetComponentsInChildren<Rigidbody>();

      foreach (var col in colliders)
      {
         col.enabled = false;
      }

      foreach (var rb in rbs)
      {
         rb.isKinematic = true;
      }

      foreach (var go in DisableWithPhysics)
      {
         go.SetActive(false);
      }
   }

   public void PlayAnimation()
   {
      var anim = GetComponent<Animation>();

      if (anim != null)
      {
         anim.Play();
      }
   }

   public void PlayEffect()
   {
      if (InnerPrizeSelection >= 0 && InnerPrizeSelection < InnerPrizes.Length
         && InnerPrizeParent)
      {
         var effect = Instantiate(InnerPrizes[InnerPrizeSelection].Prefab);
         effect.transform.position = InnerPrizeParent.transform.position;
         effect.transform.SetParent(InnerPrizeParent.transform, true);

         // Normal grants two normal tokens, None grants nothing, and any other effect grants one
         // token of that effect.
         switch (InnerPrizes[InnerPrizeSelection].Effect)
         {
            case TokenEffect.Normal:
               GameManager.Global.TokenTray.AddToken(TokenEffect.Normal);
               GameManager.Global.TokenTray.AddToken(TokenEffect.Normal);
               break;
            case TokenEffect.None:
               break;
            default:
               GameManager.Global.TokenTray.AddToken(InnerPrizes[InnerPrizeSelection].Effect);
               break;
         }
      }
   }
}
