using UnityEngine;

/// <summary>
/// The field of view is set to 60 once, at Start, on a Camera that must be on the same object.
/// </summary>
public class FOVLock : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
        GetComponent<Camera>().fov = 60;
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
