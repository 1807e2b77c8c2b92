/*
 * Widens the camera's vertical field of view in step with canvas height: 45 degrees at 1080, 90 at
 * 2160, clamped to 45 to 160.
 */
using UnityEngine;

public class ViewportAdjust : MonoBehaviour
{
   public Camera MainCam;
   public RectTransform Canvas;

   // Start is called before the first frame update
   void Start()
   {

   }

   // Update is called once per frame
   void Update()
   {
      MainCam.fieldOfView = Mathf.Clamp(Canvas.sizeDelta.y / 1080f * 45f, 45f, 160f);
   }
}
