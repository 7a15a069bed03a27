/*
 * Flings an object away along a direction while spinning it about a random horizontal axis. After
 * a set time the object is destroyed or hidden.
 */
using UnityEngine;

public class FlyAway : MonoBehaviour
{
    private Vector3 axis;
    private float spinSpeed;
    private float startTime;

    // for testing
    public float speed = 800f;
    public float duration = 3f;
    public bool doDestroy = true;
    public bool dirOverride = false;
    public Vector3 dir;

    // Use this for initialization
    void Start()
    {

        // By default the object moves straight out from the world origin; an object placed exactly
        // at the origin normalizes to zero and does not move.
        if (!dirOverride)
            dir = transform.position.normalized;

        axis = new Vector3((Random.value - .5f), 0f, (Random.value - .5f)).normalized;
        // The integer overload of Random.Range excludes its maximum, giving 500 to 999 degrees per
        // second.
        spinSpeed = Random.Range(500, 1000);
        startTime = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        transform.position += dir * Time.deltaTime * speed;
        transform.rotation = Quaternion.AngleAxis(Time.deltaTime * spinSpeed, axis) * transform.rotation;

        // Once duration has elapsed since Start, the object is destroyed. When doDestroy is off,
        // only the renderer is disabled and the object keeps moving each frame.
        if (startTime + duration < Time.time)
        {
            if (doDestroy)
                Destroy(gameObject);
            else
                GetComponent<MeshRenderer>().enabled = false;
        }
    }
}
