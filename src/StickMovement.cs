/*
 * Tilts the object toward Pitch and Roll scaled by MoveDeg, with Roll turning the opposite way
 * about y. Pitch 1 gives 10 degrees, and turning is capped at 180 degrees per second.
 */
using UnityEngine;

public class StickMovement : MonoBehaviour
{
   public float Pitch = 0f;
   public float Roll = 0f;

   public float MoveDeg = 10f;

   Quaternion rotTarget;

   // Start is called before the first frame update
   void Start()
   {

   }

   // Update is called once per frame
   void Update()
   {
      rotTarget = Quaternion.Euler(Pitch * MoveDeg, Roll * -MoveDeg, 0);
      transform.localRotation = Quaternion.RotateTowards(transform.localRotation, rotTarget, 180f * Time.deltaTime);
   }
}
