/*
 * Shows a message as a texture on a mesh. After a frame it gets a render texture from the
 * TextCamera and enables the renderer. It then drives the shader's "_CenterPoint" through
 * fadeInCurve, holds until Finish is called, plays fadeOutCurve and destroys the object. Tap
 * messages get a fixed scale, a 0.8 texture scale and a sound cue halfway through the fade-in
 * instead of the appear clip. IsFinished reads the renderer's enabled flag, which the coroutine
 * turns on after its second frame and off just before destruction.
 */
using UnityEngine;
using System.Collections;

public class FloatingText : MonoBehaviour
{
    public string message;

    private TextCamera textCamera;
    private MeshRenderer meshRenderer;

    public float duration;
    public float fadeInTime;
    public float fadeOutTime;

    public bool inFrontOfFade;

    public bool tapMessage;

    public AnimationCurve fadeInCurve;
    public AnimationCurve fadeOutCurve;

    public bool reverse;

    public AudioClip appear;
    public AudioClip disappear;
    private AudioSource audioSource;

    public bool unPausable;

    public int textPool;

    /// <summary>
    /// When unPausable is set, unscaled time keeps the fades running while Time.timeScale is 0.
    /// </summary>
    private float animTime
    {
        get
        {
            if (unPausable)
            {
                return Time.unscaledTime;
            }
            return Time.time;
        }
    }
    private bool finished;

    // Use this for initialization
    private void Start()
    {
        textCamera = FindObjectOfType<TextCamera>();
        meshRenderer = GetComponent<MeshRenderer>();
        audioSource = GetComponent<AudioSource>();

        if (inFrontOfFade)
        {
            meshRenderer.sortingLayerName = "UIVisibleInFade";
        }

        // Messages in front of the fade get order 100 in the "UIVisibleInFade" layer; others keep
        // order 0 in their current layer.
        meshRenderer.sortingOrder = inFrontOfFade ? 100 : 0;

        if (tapMessage)
        {
            transform.localScale = new Vector3(6.6f, 0.3f, 3.174f);
        }

        StartCoroutine(ShowTextCoroutine());
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public void Finish()
    {
        finished = true;
    }

    public bool IsFinished()
    {
        return !meshRenderer.enabled;
    }

    private RenderTexture rt;

    private IEnumerator ShowTextCoroutine()
    {
        yield return null;
        rt = textCamera.GetTextureWithText(message, textPool, tapMessage ? 0.8f : 1);
        meshRenderer.material.SetTexture("_MainTex", rt);
        if (tapMessage)
        {
            meshRenderer.material.SetFloat("tl", 0.15f);
        }

        yield return null;
        GetComponent<DigitizeLines>().ResetTime();
        meshRenderer.enabled = true;

        float startTime = animTime;
        // Reverse negates every curve value written to "_CenterPoint".
        float multiplier = (reverse) ? -1 : 1;

        if (!tapMessage)
            audioSource.PlayOneShot(appear);

        // Writes the curve's value at fraction 0 before the first yield, so the enabled mesh never
        // shows a stale value.
        meshRenderer.material.SetFloat("_CenterPoint", multiplier*fadeInCurve.Evaluate((animTime - startTime)/fadeInTime));

        bool beeped = false;
        while (animTime - startTime < fadeInTime)
        {

            yield return null;
            meshRenderer.material.SetFloat("_CenterPoint", multiplier*fadeInCurve.Evaluate((animTime - startTime)/fadeInTime));
            // The tap sound plays once, on the first frame past half of fadeInTime; with
            // fadeInTime 2 that is after 1 second.
            if (tapMessage && beeped == false && (animTime - startTime) > (fadeInTime/2.0f))
            {
                HexControl.instance.PlaySoundEffect(HexControl.instance.clip_tap_to_continue, 1f, 1f);
                beeped = true;
            }
        }
        startTime = animTime;

        while (!finished)
        {
            yield return null;
        }

        // The fade-out clock starts from the frame the loop sees finished, not from the end of the
        // fade-in.
        startTime = animTime;

        while (animTime - startTime < fadeOutTime)
        {
            yield return null;
            meshRenderer.material.SetFloat("_CenterPoint", multiplier*fadeOutCurve.Evaluate((animTime - startTime)/fadeOutTime));
        }

        meshRenderer.enabled = false;
        Destroy(gameObject);
    }

    /// <summary>
    /// The text texture is requested again when focus returns, at the scale it was made with.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            rt = textCamera.GetTextureWithText(message, textPool, tapMessage ? 0.8f : 1);
            meshRenderer.material.SetTexture("_MainTex", rt);
        }
    }

    /// <summary>
    /// Lets other code force the texture refresh done on regaining focus.
    /// </summary>
    public void SimulateApplicationFocus()
    {
        OnApplicationFocus(true);
    }
}
