/*
 * Drives a grid's look through a slim and a fat mesh renderer and four material copies made in
 * Start, and writes shader floats to them. AnimateOn and Surge show the fat grid with initColor
 * and restart the animTime clock. Update advances animTime, and after animPeriod it starts
 * CoolGrid. CoolGrid cross-fades intensity from the fat grid to the slim one, blends the slim
 * material toward normalColor and alphaTweak2, then hides the fat grid. DoEnding sets doingEnding,
 * which stops animTime writes to the slim material and keeps cooling from starting. Start must run
 * before the other methods, since it creates the copies they use.
 */
using UnityEngine;
using System.Collections;
using System;

public class HexGridAnimator : MonoBehaviour
{
    private float gridAnimStartTime;
    private bool animating;

    public Material gridMaterialAnim;
    public Material gridMaterialDef;
    public Material gridMaterialEnding;

    private Material animInstSlim;
    private Material animInstFat;
    private Material defInst;
    private Material endingInst;
    public float animPeriod;
    public float coolDuration = 1.5f;

    public MeshRenderer gridSlim;
    public MeshRenderer gridFat;

    public float slimUVScale;
    public float fatUVScale;

    /// <summary>
    /// Hue, saturation and intensity. lerp blends each one on its own with Mathf.Lerp, which clamps
    /// t to 0..1. For example, h from 0 to 1 at t 0.5 gives 0.5.
    /// </summary>
    [Serializable]
    public struct ColorParam
    {
        public float h;
        public float s;
        public float i;

        public static ColorParam lerp(ColorParam a, ColorParam b, float t)
        {
            ColorParam res;
            res.h = Mathf.Lerp(a.h, b.h, t);
            res.s = Mathf.Lerp(a.s, b.s, t);
            res.i = Mathf.Lerp(a.i, b.i, t);
            return res;
        }
    }

    public ColorParam madeLineColor;
    public ColorParam initColor;
    public ColorParam normalColor;

    public float alphaTweak1;
    public float alphaTweak2;
    public float makeLineIntensity;

    private bool doingEnding = false;
    private Coroutine cooling;

    // Use this for initialization
    private void Start()
    {
        // Copies of the assets keep the per-grid values off the shared materials. The two anim
        // copies let slim and fat carry different settings.
        animInstSlim = Instantiate(gridMaterialAnim);
        animInstSlim.name = "Anim slim";
        animInstFat = Instantiate(gridMaterialAnim);
        animInstFat.name = "Anim fat";
        defInst = Instantiate(gridMaterialDef);
        endingInst = Instantiate(gridMaterialEnding);

        gridSlim.material = animInstSlim;
        gridFat.material = animInstFat;

        animInstSlim.SetFloat("uvYSscale", slimUVScale);
        animInstFat.SetFloat("uvYSscale", fatUVScale);
        // The ending material uses the fat scale because DoEnding puts it on the fat renderer.
        endingInst.SetFloat("uvYSscale", fatUVScale);

        SetFloatOnAllMats("animTime", 0);

        SetNormalMatParams();

        gridAnimStartTime = Time.time;

        gridSlim.enabled = true;
    }

    private IEnumerator CoolGrid()
    {
        float spacerDelay = 0;
        gridSlim.enabled = true;
        animInstSlim.SetFloat("intensTweak", 0);

        yield return new WaitForSeconds(spacerDelay);

        // Over 0.5 s the fat intensity falls from initColor.i to 0 while the slim one rises to it.
        // With initColor.i at 2 and fraction 0.25, the values are 1.5 and 0.5.
        MyUtil.Progress progress = new MyUtil.Progress(0.5f, false, false);

        while (!progress.finished)
        {
            animInstFat.SetFloat("intensTweak", Mathf.Lerp(initColor.i, 0, progress.fraction));
            animInstSlim.SetFloat("intensTweak", Mathf.Lerp(0, initColor.i, progress.fraction));
            yield return null;
        }

        yield return new WaitForSeconds(spacerDelay);

        // Over coolDuration the slim grid blends from initColor to normalColor and from
        // alphaTweak1 to alphaTweak2.
        progress = new MyUtil.Progress(coolDuration, false, false);
        while (!progress.finished)
        {
            SetMaterialHSI(animInstSlim, ColorParam.lerp(initColor, normalColor, progress.fraction));
            animInstSlim.SetFloat("alphaTweak", Mathf.Lerp(alphaTweak1, alphaTweak2, progress.fraction));
            yield return null;
        }
        yield return new WaitForSeconds(spacerDelay);

        gridFat.enabled = false;
    }

    private void SetMaterialHSI(Material mat, ColorParam c)
    {
        mat.SetFloat("hue", c.h);
        mat.SetFloat("sat", c.s);
        mat.SetFloat("intensTweak", c.i);
    }

    private void SetFloatOnAllMats(string name, float v)
    {
        // During the ending, the slim material's values stay as they are.
        if (!doingEnding)
        {
            animInstSlim.SetFloat(name, v);
        }
        animInstFat.SetFloat(name, v);
        defInst.SetFloat(name, v);
        endingInst.SetFloat(name, v);
    }

    public void SetMipMapBias(float m)
    {
        animInstSlim.GetTexture("_ColorTex").mipMapBias = m;
        animInstFat.GetTexture("_ColorTex").mipMapBias = m;
    }

    // Update is called once per frame
    private void Update()
    {
        if (animating)
        {
            float t = Time.time - gridAnimStartTime;
            SetFloatOnAllMats("animTime", t);

            // Cooling starts once, because animating is cleared in the same step.
            if (t > animPeriod && !doingEnding)
            {
                cooling = StartCoroutine(CoolGrid());
                animating = false;
            }
        }
 
        // Each frame this overrides the slim colour with a blend from normalColor toward
        // madeLineColor. An intensity of 1 gives madeLineColor.
        if(makeLineIntensity > 0)
            SetMaterialHSI(animInstSlim, ColorParam.lerp(normalColor, madeLineColor, makeLineIntensity));
    }

    private void SetInitialMatParams()
    {
        SetMaterialHSI(animInstSlim, initColor);
        SetMaterialHSI(animInstFat, initColor);
        SetMaterialHSI(defInst, initColor);
        SetMaterialHSI(endingInst, initColor);

        SetFloatOnAllMats("alphaTweak", alphaTweak1);
    }

    private void SetNormalMatParams()
    {
        SetMaterialHSI(animInstSlim, normalColor);
        SetMaterialHSI(animInstFat, normalColor);
        SetMaterialHSI(defInst, normalColor);
        SetMaterialHSI(endingInst, normalColor);

        SetFloatOnAllMats("alphaTweak", alphaTweak2);
        SetFloatOnAllMats("animTime", 100);
    }

    /// <summary>
    /// Turning animation on restarts the clock, stops a running cool-down and resets animTime to 0
    /// on every material.
    /// </summary>
    public void SetAnimating(bool a)
    {
        if (a)
        {
            // A running cool-down is stopped so it cannot overwrite the restarted look or hide the
            // fat grid later.
            if (cooling != null)
                StopCoroutine(cooling);
            gridAnimStartTime = Time.time;
            SetFloatOnAllMats("animTime", 0);
        }
        animating = a;
    }

    public void AnimateOn()
    {
        gridFat.enabled = true;
        gridSlim.enabled = false;
        SetInitialMatParams();
        SetAnimating(true);
    }

    public void Surge()
    {
        // "centre" becomes the world point 50 units in front of the main camera.
        Vector3 centre = Camera.main.transform.TransformPoint(new Vector3(0, 0, 50));
        animInstFat.SetVector("centre", centre);
        gridFat.enabled = true;
        gridSlim.enabled = false;
        SetInitialMatParams();
        SetAnimating(true);
    }

    public IEnumerator DoEnding()
    {
        doingEnding = true;

        gridFat.enabled = true;
        gridFat.material = endingInst;
        SetMaterialHSI(endingInst, initColor);
        // The restarted clock runs without starting a cool-down, since doingEnding is already set.
        SetAnimating(true);

        MyUtil.Progress prog = new MyUtil.Progress(1.0f, false, false);

        // Over the first second alpha rises from 0 to 1 with the cutoff at 1000.
        endingInst.SetFloat("cutoffHeight", 1000);
        while (!prog.finished)
        {
            endingInst.SetFloat("alphaTweak", prog.fraction);
            yield return null;
        }

        gridSlim.enabled = false;
        prog = new MyUtil.Progress(6.0f, false, false);

        while (!prog.finished)
        {
            // The cutoff then falls from 60 to -100 over 6 s. At fraction 0.5 it is -20.
            endingInst.SetFloat("cutoffHeight", 60 - prog.fraction * 160);
            yield return null;
        }
    }

    public void Off()
    {
        gridSlim.enabled = false;
        gridFat.enabled = false;
    }
}
