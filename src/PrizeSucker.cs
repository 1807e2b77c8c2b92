/*
 * Pulls prizes by moving each PrizeParent in this trigger by Suction per second. The list is
 * cleared each FixedUpdate, before that step's trigger calls, so a prize with several colliders
 * moves only once per physics step.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrizeSucker : MonoBehaviour
{

   private List<PrizeParent> prizeParents = new List<PrizeParent>();

   public Vector3 Suction;

   // Start is called before the first frame update
   void Start()
   {

   }

   // Update is called once per frame
   void Update()
   {

   }

   private void FixedUpdate()
   {
      prizeParents.Clear();
   }

   void OnTriggerStay(Collider other)
   {
      var prizeParent = PrizeParent.GetPrizeParent(other.gameObject);

      if (prizeParent && !prizeParents.Contains(prizeParent))
      {
         prizeParents.Add(prizeParent);
         prizeParent.transform.position += Suction * Time.fixedDeltaTime;
      }

   }
}
