/*
 * Runs the looping title sequence while the game scene loads in the background. Start kicks off
 * the entitlement check, the looping intro coroutine and the scene load with activation held back.
 * MainCoroutine repeats a loop: it tints the lights, explodes the IntroRotator tiles, fades in the
 * logo, resets the tiles and then shows the start prompt. The prompt is shown only after the
 * entitlement callback has set its flags. A tap hides the intro and fades out. Taps made during
 * the fade can choose a starting stage. Setting allowSceneActivation then lets the preloaded scene
 * take over.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.VR;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;

public class IntroControl : MonoBehaviour {

    public float lightDelay;
    public float lightDuration;
    public float gridMatDelay;
    public float explodeDelay;
    public float tapStartDelay;
    public float reappearDelay;
    public float fadeLogoDelay = 1;
    public float fadeLogoDuration = 1;

    public Vector3 explodePositoin;
    public float explodeRadius;

    public GameObject digitalMessage;
    public GameObject standingReco;
    public bool doStandingReco;

    public Light[] light;
    public Color[] colors;

    public float animTime;
    public Material gridMaterial;
    float startTime;

    public Bloom bloom;
    public AnimationCurve bloomCurve;
    public float blastSpeed;

    public Color gridColor;
    public Transform explodePos;

    AsyncOperation async;

    public AudioClip clip_burst;
    public AudioClip clip_messageAppear;

    public MeshRenderer logo;
    public UnityEngine.UI.Text digitalText;

    /// <summary>
    /// Both flags are written by the entitlement callback or its catch block. MainCoroutine polls
    /// them before showing the start prompt.
    /// </summary>
    bool entitlementCheckComplete = false;
    bool entitled = false;

    void Start()
    {
        DoEntitlementCheck();

        OVRPlugin.cpuLevel = 2;
        OVRPlugin.gpuLevel = 3;

        gridMaterial.SetColor("_Color1", gridColor);
        startTime = Time.time;

        // A new game starts with the prompt text blank until MainCoroutine sets it.
        if (AppState.instance.startingNewGame)
        {
            digitalText.text = string.Empty;
        }
        StartCoroutine(MainCoroutine());
        StartCoroutine(BloomControl());

        // Low background loading priority, so the background scene load interferes less with the
        // intro animation.
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        StartCoroutine(MainLevelLoader(false));
    }

    void DebugNotEntitled( Oculus.Platform.Message msg )
    {
        string result = string.Empty;
        Oculus.Platform.Models.Error err = msg.GetError();
        if( err.Message != null )
        {
            result += "msg:" + err.Message;
        }
        result += " http:" + err.HttpCode;
        result += " code:" + err.Code;

        AppState.instance.LogEvent("Not entitled:" + result, 0, string.Empty);
	}

    void DebugNotEntitledException(System.Exception e)
    {
        string result = string.Empty;
        if (e.Message != null)
        {
            result += "msg:" + e.Message;
        }

        result += " str:" + e.ToString();

        AppState.instance.LogEvent("Initex:" + result, 0, string.Empty);
    }

    /// <summary>
    /// Sets entitlementCheckComplete on every path: in the async callback for success or error, or
    /// in the catch block if initialization throws. This keeps MainCoroutine from waiting forever.
    /// Any failure leaves entitled false, and the prompt then shows NOT ENTITLED.
    /// </summary>
    void DoEntitlementCheck()
    {
        try
        {
            Oculus.Platform.Core.Initialize();
            Oculus.Platform.Entitlements.IsUserEntitledToApplication()
            .OnComplete((Oculus.Platform.Message msg) =>
            {
                entitlementCheckComplete = true;
                if (msg.IsError)
                {
                    entitled = false;
                    DebugNotEntitled(msg);
                }
                else
                {
                    entitled = true;
                }
            });
        }
        catch (System.Exception e)
        {
            entitlementCheckComplete = true;
            entitled = false;
            DebugNotEntitledException(e);


        }
    }

    IEnumerator MainLevelLoader(bool allowSceneActivation)
    {
        yield return null;
        // Loads the HexGame scene asynchronously. With allowSceneActivation false, Unity loads the
        // scene but does not switch to it until the flag is set to true after the start tap.
        async = Application.LoadLevelAsync("HexGame");
        async.allowSceneActivation = allowSceneActivation;

        int lastReport = 0;

        // The loop has no exit. It reads progress in tenths each frame for as long as the
        // component lives.
        while (true)
        {
            int tenths = (int)( async.progress * 10);
            if ( tenths > lastReport)
            {
                lastReport = tenths;
            }
            yield return null;
        }
    }
    
    void ResetLights()
    {
        for (int i = 0; i < light.Length; i++)
        {
            light[i].color = Color.white * 0.5f;
        }
    }

    void Update()
    {
        // Time since Start, shifted back by 3 s, drives the grid shader. For example, 5 s after
        // Start with gridMatDelay 1, animTime is 2 and the shader receives 1.
        animTime = Time.time - startTime - 3;
        gridMaterial.SetFloat("animTime", animTime - gridMatDelay);
    }

    IEnumerator BloomControl()
    {
        while (true)
        {
            yield return null;
        }
    }

    IEnumerator MainCoroutine()
    {
        bool finished = false;
        while (true)
        {
            ResetLights();
            finished = false;
            FaceTilesForward();
            yield return new WaitForSeconds(lightDelay);

            float lightStartTime = Time.time;
            while (Time.time - lightStartTime < lightDuration)
            {
                // Blends each light from half-white to its own colour over lightDuration, with t
                // running from 0 to just under 1. colors needs at least as many entries as light.
                for (int i = 0; i < light.Length; i++)
                {
                    float t = (Time.time - lightStartTime) / lightDuration;
                    light[i].color = Color.Lerp(Color.white * 0.5f, colors[i], t);
                }
                yield return null;
            }

            digitalMessage.GetComponent<Canvas>().enabled = false;
            yield return new WaitForSeconds(explodeDelay);
            GetComponent<AudioSource>().PlayOneShot(clip_burst);
            DoExplode();
            StartCoroutine(FadeLogo());
            yield return new WaitForSeconds(reappearDelay);
            ResetTiles();
            yield return new WaitForSeconds(tapStartDelay);
            // Waits until the entitlement result is known before choosing the prompt text.
            while (entitlementCheckComplete == false)
            {
                yield return null;
            }
            if (entitled)
            {
                digitalText.text = "TAP  TO  START";
            }
            else
            {
                digitalText.text = "NOT ENTITLED";
            }
            digitalMessage.GetComponent<Canvas>().enabled = true;
            digitalMessage.GetComponent<MeshFlasher>().enabled = true;
            GetComponent<AudioSource>().PlayOneShot(clip_messageAppear);

            // When not entitled, the coroutine parks here forever, so the intro never loops again
            // and taps are never read.
            if (!entitled)
            {
                while (true)
                {
                    yield return null;
                }
            }
            while (finished == false)
            {
                // Mouse button 0 serves as the tap. After the tap the tiles and logo are hidden
                // and the optional standing recommendation is shown. The screen then fades out to
                // full opacity.
                if (Input.GetMouseButtonDown(0))
                {
                    OVRScreenFade2 fader = GameObject.FindObjectOfType<OVRScreenFade2>();
                    fader.fadeTime = 0.8f; 
                    digitalMessage.GetComponent<MeshFlasher>().enabled = false;
                    digitalMessage.GetComponent<Canvas>().enabled = true;
                    HideTiles();
                    digitalText.text = "";
                    logo.gameObject.SetActive(false);
                    yield return new WaitForSeconds(0.7f);
                    digitalText.text = "";

                    if (doStandingReco)
                    {
                        standingReco.SetActive(true);
                        yield return new WaitForSeconds(1.55f);
                    }
                    fader.fadeTime = 0.8f;
                    fader.FadeOut(1);
                    int taps = 0;
                    // Counts extra taps made while the fade runs. More than 6 selects a starting
                    // stage of taps minus 6; for example, 8 taps loads the first level of stage 2.
                    while (fader.currentAlpha < 1)
                    {
                        yield return null;
                        if(Input.GetMouseButtonDown(0))
                        {
                            taps ++;
                        }
                    }
                    if(taps > 6)
                    {
                        AppState.instance.levelToLoad = HexControl.GetFirstLevelOfStage(taps - 6);
                    }
                    // Releases the held scene load so HexGame activates.
                    async.allowSceneActivation = true;

                }
                yield return null;
            }
        }
    }

    void SetText()
    {
        

    }

    void HideTiles()
    {
        IntroRotator[] irs = GameObject.FindObjectsOfType<IntroRotator>();
        foreach (IntroRotator ir in irs)
        {
            ir.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Turns the tiles back from facing forward and resets them with a slower spin of 0.4, ready
    /// for the next cycle.
    /// </summary>
    void ResetTiles()
    {

        IntroRotator[] irs = GameObject.FindObjectsOfType<IntroRotator>();
        foreach (IntroRotator ir in irs)
        {
            ir.faceFoward = false;
            ir.doReset();
            ir.speed = 0.4f;
        }

    }

    void FaceTilesForward()
    {
        IntroRotator[] irs = GameObject.FindObjectsOfType<IntroRotator>();
        foreach (IntroRotator ir in irs)
        {
            ir.faceFoward = true;
            ir.GetComponent<MeshRenderer>().enabled = true;
        }
    }
    
    /// <summary>
    /// After fadeLogoDelay, ramps the logo colour from black toward white over fadeLogoDuration.
    /// </summary>
    IEnumerator FadeLogo()
    {
        yield return new WaitForSeconds(fadeLogoDelay);
        float startTime = Time.time;
        while (Time.time - startTime < fadeLogoDuration)
        {
            float t = (Time.time - startTime) / fadeLogoDuration;
            logo.material.SetColor("_Color", Color.white * t);
            yield return null ;
        }
    }

    /// <summary>
    /// Gives each tile without a FlyAway one that does not destroy it, so ResetTiles can bring it
    /// back. Speed is blastSpeed times a random factor between 1 and 2 times the explosion
    /// transform's x scale; for example, blastSpeed 2, Random.value 0.5 and scale 1 give 3.
    /// Direction points away from explodePos with random jitter, and duration is 1 to 2.5 s.
    /// </summary>
    void DoExplode()
    {
        IntroRotator[] irs = GameObject.FindObjectsOfType<IntroRotator>();
        foreach (IntroRotator ir in irs)
        {
            if (!ir.GetComponent<FlyAway>())
            {
                FlyAway flyAway = ir.gameObject.AddComponent<FlyAway>();
                flyAway.doDestroy = false;
                flyAway.speed = blastSpeed * (1 + UnityEngine.Random.value) * explodePos.lossyScale.x;
                flyAway.dirOverride = true;
                flyAway.dir = (ir.transform.position - explodePos.position + UnityEngine.Random.insideUnitSphere * explodePos.lossyScale.x).normalized ;
                flyAway.duration = 1 + 1.5f * UnityEngine.Random.value;
            }
        }
    }

}
