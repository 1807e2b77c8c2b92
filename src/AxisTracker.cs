/*
 * Makes this object copy another object's position on the axes picked by a 0–1 mask, keeping its
 * own starting coordinate on the other axes.
 */
using UnityEngine;

public class AxisTracker : MonoBehaviour
{
    public GameObject ObjToFollow;
    public Vector3 AxisMask = new Vector3(1, 1, 1);

    void Start()
    {
        AxisMask = new Vector3(Mathf.Clamp(AxisMask.x, 0, 1), Mathf.Clamp(AxisMask.y, 0, 1), Mathf.Clamp(AxisMask.z, 0, 1));
        Vector3 InverseAxisMask = new Vector3(1, 1, 1) - AxisMask;
        // With mask (1,0,1) only the starting y survives here, so y stays fixed while x and z
        // follow.
        OrigPosition = Vector3.Scale(this.transform.position, InverseAxisMask); 
    }

    void Update()
    {
        if (ObjToFollow)
        {
            transform.position = Vector3.Scale(ObjToFollow.transform.position, AxisMask) + OrigPosition;
        }
    }
    private Vector3 OrigPosition = new Vector3(0, 0, 0);
}
