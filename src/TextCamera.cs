using TMPro;
using UnityEngine;

//  we render text with its own camera into render textures
public class TextCamera : MonoBehaviour
{
    public Camera cam;
    public TextMeshProUGUI textObject;
    public Material targetMaterial;
    public RenderTextureFormat textureFormat = RenderTextureFormat.Default;
    public int depthBits = 24;

    public float defaultFontSize = 94.0f;

    // if we just render the same image every frame, we only need one texture; if we're rendering a new image every frame, we need alt least two as we still
    // need to set the quad for frame n while frame n+1 is being worked on
    // to cope with sliding windows and the like, we'll have a pool of textures and cycle through them
    // so the set function is just given a number of which texture to use
    public int antiAliasingSamples = 1;

    class TextureInfo
    {
        public RenderTexture rt;
        public string text;
        public bool waitingForRender;
        public float scale;
    }

    /// <summary>
    /// A ring of textures: a texture comes back after numTextures requests to the same pool, so
    /// callers must be done with it by then.
    /// </summary>
    class TexturePool
    {
        public int numTextures;
        public TextureInfo[] renderTex;
        public string[] strings;
        public int nextRT;

        public TexturePool(int n)
        {
            numTextures = n;
            renderTex = new TextureInfo[numTextures];
            for (int i = 0; i < renderTex.Length; ++i)
                renderTex[i] = new TextureInfo();
        }

        public TextureInfo GetNextTexture()
        {
            TextureInfo tex = renderTex[nextRT];
            // numTextures must be at least 1. With 4, the order is 0, 1, 2, 3, 0.
            nextRT = (nextRT + 1) % numTextures;
            return tex;
        }
    }
    /// <summary>
    /// The pool argument must be 0 or 1.
    /// </summary>
    TexturePool[] texturePools = new TexturePool[2];

    public TextCamera()
    {
    }

    void Start()
    {
        // Pools are built here rather than in a field initializer, because inspector values such
        // as numTextures are applied after construction.
        for (int p = 0; p < texturePools.Length; p++)
            texturePools[p] = new TexturePool(numTextures);

        // The camera stays off until Update finds a pending texture.
        cam.enabled = false;

        for (int p = 0;p < texturePools.Length;p++)
        {
            for (int i = 0; i < numTextures; ++i)
            {
                // for now, allaocating render textures up front; if Unity objects to this, we can change the classes to have deferred constructors
                texturePools[p].renderTex[i].rt = new RenderTexture(width, height, depthBits, textureFormat, RenderTextureReadWrite.Linear);
                texturePools[p].renderTex[i].rt.antiAliasing = antiAliasingSamples;
                texturePools[p].renderTex[i].waitingForRender = false;
                texturePools[p].renderTex[i].text = string.Empty;
            }
        }
    }

    void OnDestroy()
    {
        foreach (TexturePool pool in texturePools)
            if (pool != null)
                foreach (TextureInfo t in pool.renderTex)
                    Destroy(t.rt);
    }

    // gets a render texture containg an image with the given text
    // assumes we don't want to use more than half of our pool textures
    // so to combine different texts without clobbering anything currently still in use, use two pools per text
    public RenderTexture GetTextureWithText(string text, int pool, float size = 1.0f)
    {
        // The texture is returned at once but only holds this text after a later render.
        var tex = texturePools[pool].GetNextTexture();
        tex.text = text;
        tex.waitingForRender = true;
        tex.scale = size;
        return tex.rt;
    }

    public int numTextures;
    public int width;
    public int height;
    public bool createDepthTexture;
    public bool continuousExposure;

    int frameOfTextureRequest;


    void Update()
    {
        // kick a render for the references one of our pending textures
        TextureInfo nextPending = null;
        // Only one pending texture is rendered per frame, starting with pool 0. Several requests
        // made in one frame fill over successive frames.
        foreach (var pool in texturePools)
        {
            foreach (var t in pool.renderTex)
            {
                if (t.waitingForRender)
                {
                    nextPending = t;
                    break;
                }
            }
            if (nextPending != null)
                break;
        }
        if(nextPending != null)
        {
            textObject.text = nextPending.text;
            // The size is truncated; 94 at scale 1.5 gives 141.
            textObject.fontSize = (int)(defaultFontSize * nextPending.scale);
            cam.targetTexture = nextPending.rt;
            cam.enabled = true;
            nextPending.waitingForRender = false;
        }
        else
        {
            // With continuousExposure the camera keeps rendering into the last target every frame.
            if (!continuousExposure)
                cam.enabled = false;
        }
    }

}
