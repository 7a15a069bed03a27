using UnityEngine;

/// <summary>
/// Turns this object about the vertical axis to trail the main camera's yaw. It only accelerates
/// once the view leaves the dead zone, so small head movements leave it still.
/// </summary>
public class ViewFollowerMotorized : MonoBehaviour
{
    private float currentAngle;
    private float currentAngleSpeed; // positive means we rotate in positive direction
    public float range; // dead zone extent
    public float speed; // how quickly we accelerate (degrees/s^2)
    public float speedLimit;
    public float speedDecay; // how quickly we slow down exponentinally
    public float breakDecay; // used if we're going the wrong way - lets us stop quicker 

    // Start is called before the first frame update
    void Start()
    {
        currentAngle = 0;
    }

    // Update is called once per frame
    void Update()
    {
        Transform viewDir = Camera.main.transform;
        Vector3 dir = viewDir.transform.rotation.eulerAngles;
        dir.x = 0;
        dir.z = 0; // ignore vertical
        float dAng = dir.y - currentAngle;
        // The +540 keeps the left side positive, because C# % keeps the dividend's sign. For
        // example, view 10 and current 350 give -340, which becomes 200 % 360 - 180 = 20.
        dAng = (dAng + 540) % 360 - 180; // move to -180 -> 180 to cover shortest rotation
                                        // positive dAng means we're rotating positively
        if (dAng > range)
        {
            currentAngleSpeed += speed * Time.deltaTime;
        }
        else 
        if (dAng < -range)
        {
            currentAngleSpeed -= speed * Time.deltaTime;
        }
        else // dead zone - lets us slow down to rest
        {
            float decay = speedDecay;
            // Decay is the fraction of speed left after one second, whatever the frame rate. For
            // example, 0.1 keeps 10%, so values should stay below 1.
            if ((currentAngleSpeed > 0) != (dAng > 0))
                decay = breakDecay;
            currentAngleSpeed *= Mathf.Pow(decay, Time.deltaTime); // decay by a constant amount dependent on time
        }
        currentAngleSpeed = Mathf.Clamp(currentAngleSpeed, -speedLimit, speedLimit);
        currentAngle += currentAngleSpeed * Time.deltaTime;
        // Only one +360 is added, so a single step must stay above -360 degrees.
        currentAngle = (currentAngle + 360) % 360; // purely to stay within valid angles
        dir.y = currentAngle;
        Quaternion quat = Quaternion.Euler(dir);
        transform.rotation = quat;

    }
}
