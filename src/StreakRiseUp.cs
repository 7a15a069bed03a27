using UnityEngine;

public class StreakRiseUp : MonoBehaviour
{
    Vector3 initPosition;
    float prog;
    // Start is called before the first frame update
    void Start()
    {
        initPosition = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        // At streakSpeed 1, prog reaches 1 after six seconds.
        prog += HexControl.instance.streakSpeed * Time.deltaTime / 6;
        Vector3 pos = initPosition;
        // Cubing prog slows the start. y runs from -2600 up to -1300 while x and z keep their
        // starting values.
        pos.y = Mathf.SmoothStep(-1800,-500, Mathf.Clamp01(prog * prog * prog))- 800;
        transform.position = pos;
        // The renderer is first enabled only after a position has been written.
        GetComponent<MeshRenderer>().enabled = true;
    }

}
