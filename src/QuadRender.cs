using System.IO;
using UnityEngine;

public class QuadRender : MonoBehaviour
{
    GameObject quad;
    public int textureHeight;
    public RenderTexture rt;
    // Start is called before the first frame update
    void Start()
    {
        // Needs at least one child; only the first is used.
        quad = transform.GetChild(0).gameObject; // always one child
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void MakeSquarePngFromOurVirtualThingy(RenderTexture tempRT)
    {
        // ReadPixels copies from RenderTexture.active, so tempRT must be made active before it.
        RenderTexture.active = tempRT;
        Texture2D virtualPhoto =
            new Texture2D(tempRT.width, tempRT.height, TextureFormat.ARGB32, false);
        // false, meaning no need for mipmaps
        virtualPhoto.ReadPixels(new Rect(0, 0, tempRT.width, tempRT.height), 0, 0);
        RenderTexture.active = null; //can help avoid errors 

        var bytes = virtualPhoto.EncodeToPNG();
        Destroy(virtualPhoto);
        // Every call overwrites the same file under Application.dataPath.
        File.WriteAllBytes(OurTempSquareImageLocation(), bytes);
    }
    string OurTempSquareImageLocation()
    {
        string path = Application.dataPath + "/" + "p" + ".png";

        return path;
    }
}
