using UnityEngine;

public class ScreenShotTaker : MonoBehaviour
{
    bool takeHiResShot = false;

    public int resHeight = 3300;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public static string ScreenShotName(int width, int height)
    {
        // The timestamp is to the second, so two shots of the same size within one second share a
        // name.
        return string.Format("{0}/screenshots/screen_{1}x{2}_{3}.png",
                             Application.dataPath,
                             width, height,
                             System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
    }

    void LateUpdate()
    {
    }
}
