/*
 * Turns the object about the world Y axis toward one of three yaw angles chosen every frame from
 * the raw Lean axis, by at most LeanVelDegPerSec degrees per second.
 */
using UnityEngine;

public class LeanControl : MonoBehaviour
{
    public float PosLeanDeg = 90f;
    public float NegLeanDeg = -90f;
    public float NeutralLeanDeg = 0f;
    public float LeanVelDegPerSec = 120f;

    private Quaternion destAngle_;

    // Start is called before the first frame update
    void Start()
    {
        // This placeholder is replaced in every Update before it is used.
        destAngle_ = new Quaternion();
    }

    // Update is called once per frame
    void Update()
    {
        // Raw values from -0.1 to 0.1 count as no input and select NeutralLeanDeg.
        if(Input.GetAxisRaw("Lean") < -0.1f)
        {
            destAngle_ = Quaternion.AngleAxis(NegLeanDeg, new Vector3(0,1,0));
        }
        else if (Input.GetAxisRaw("Lean") > 0.1f)
        {
            destAngle_ = Quaternion.AngleAxis(PosLeanDeg, new Vector3(0, 1, 0));
        }
        else
        {
            destAngle_ = Quaternion.AngleAxis(NeutralLeanDeg, new Vector3(0, 1, 0));
        }
        // RotateTowards caps the step, so at 120°/s and 60 fps the object turns 2° per frame.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, destAngle_, LeanVelDegPerSec * Time.deltaTime);
    }
}
