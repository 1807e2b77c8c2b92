/*
 * Each frame draws a two-point line straight down from StartPoint plus StartOffset to the first
 * collider hit, and moves the optional light to that end point.
 */
using UnityEngine;

public class LaserAimAssist : MonoBehaviour
{
    public GameObject StartPoint;
    public Vector3 StartOffset;
    public LineRenderer Line;
    public Light LaserLight;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        Vector3 startPos = StartPoint.transform.position + StartOffset;
        // Without a hit, the line ends 10 units below the start.
        Vector3 endPoint = startPos + new Vector3(0, -10, 0);
        RaycastHit hitInfo;
        if (Physics.Raycast(new Ray(startPos, new Vector3(0, -1, 0)), out hitInfo))
        {
            endPoint = hitInfo.point;
        }

        Line.SetPosition(0, startPos);
        Line.SetPosition(1, endPoint);

        if (LaserLight)
        {
            // The light sits 0.04 units above the hit point.
            LaserLight.transform.position = endPoint + new Vector3(0, 0.04f, 0);
        }
    }
}
