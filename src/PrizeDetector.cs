/*
 * Raises PrizeDetected with the owning PrizeParent on every physics step that a collider stays in
 * this trigger. Listeners therefore get repeated calls for the same prize, one per touching
 * collider.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class PrizeDetectedEvent : UnityEvent<PrizeParent>
{

}

public class PrizeDetector : MonoBehaviour
{
   public PrizeDetectedEvent PrizeDetected;

   // Start is called before the first frame update
   void Start()
   {
      
   }

   // Update is called once per frame
   void Update()
   {
      
   }

   void OnTriggerStay(Collider other)
   {

      var prizeParent = PrizeParent.GetPrizeParent(other.gameObject);

      if (prizeParent)
      {
         PrizeDetected.Invoke(prizeParent);
      }
   }
}
