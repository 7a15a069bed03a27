/*
 * Drives the planet-map panel. Start gathers the "Planet"-tagged objects under mapObjects, hides
 * their sprites, sets sorting layers and creates per-object grid and orbit materials. PhaseInCR
 * grows the grid and orbit shader parameters and then calls BuildIcons to show icons from
 * currentPlanet onward. AnimateCR moves the current-planet marker onto the next planet's hex icon.
 * PhaseOutCR hides everything and shrinks the shaders back. AddText_CR types text one character at
 * a time, in step with a looping sound effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class PlanetPanelControl : MonoBehaviour
{
    public GameObject hexedIconPrefab;
    public GameObject currentIconPrefab;
    public float iconScale = 0.05f;
    public float currentIconScale = 0.05f;
    public Transform controlsPanel;
    public TextMeshPro text;
    public Transform mapObjects;

    public int currentPlanet;

    /// <summary>
    /// The hex icon of the planet at currentPlanet. It is hidden and set only once, because
    /// BuildIcons assigns it only while it is null.
    /// </summary>
    GameObject firstHexIcon;

    bool haveTarget;
    Transform target;

    Transform initial;

    Transform currentTransform;
    PanelRotate panelRotate;

    List<Material> orbitMaterials = new List<Material>();
    Material gridMaterial;

    List<GameObject> gos = new List<GameObject>();
    List<GameObject> addedicons = new List<GameObject>();

    public float defaultSizeX = 0.77f;
    public float defaultSizeY = 0.38f;

    void Start()
    {
        panelRotate = GetComponent<PanelRotate>();

        foreach (Transform t in mapObjects)
        {
            if (t.gameObject.CompareTag("Planet"))
            {
                gos.Add(t.gameObject);
                foreach(SpriteRenderer sr in t.GetComponentsInChildren<SpriteRenderer>())
                {
                    sr.enabled = false;
                }
            }
        }

        // Must run before the orbit loop below, because it is what fills orbitMaterials.
        RecursivelySetDrawLayer(transform, "UIVisibleInFade");

        // The grid starts at size 0 and stays invisible until PhaseInCR enlarges it.
        MeshRenderer grid = transform.GetChild(0).GetChild(0).Find("Grid").GetComponent<MeshRenderer>();
        gridMaterial = MyUtil.InstantiateMaterial(grid);
        gridMaterial.SetFloat("sizeX", 0);
        gridMaterial.SetFloat("sizeY", 0);

        foreach (Material orbitMaterial in orbitMaterials)
        {
            orbitMaterial.SetFloat("sizeX", 1.34f);
            orbitMaterial.SetFloat("sizeY", 0.7f);
            orbitMaterial.SetVector("fadeInDir", mapObjects.GetComponent<MapObjectParams>().fadeInDir);

        }
    }

    public void SetGenerateDelays()
    {
        // Assigns delays 1, 2, 3 and so on, in whatever order FindObjectsOfType returns.
        var planets = FindObjectsOfType<PixelPlanet>();
        int i = 1;
        foreach(PixelPlanet planet in planets)
        {
            planet.generateDelay = i++;
        }
    }


    GameObject GetHexIconChild(Transform t)
    {
        foreach (Transform child in t)
        {
            // Returns the first child whose name contains the substring, or null if none does.
            if (child.name.Contains("exed"))
                return child.gameObject;
        }
        return null;
    }

    void BuildIcons()
    {
        int i = 0;

        foreach (GameObject go in gos)
        {
            foreach (SpriteRenderer sr in go.GetComponentsInChildren<SpriteRenderer>())
            {
                sr.enabled = true;
            }
            GameObject hexIcon = GetHexIconChild(go.transform);

            // is this one at or after current planet index
            if (i >= currentPlanet)
            {
                if(firstHexIcon == null)
                {
                    firstHexIcon = hexIcon;
                    firstHexIcon.SetActive(false);
                } else
                {
                    if(!haveTarget)
                    {
                        target = hexIcon.transform;
                        haveTarget = true;
                    }
                }
                addedicons.Add(hexIcon);
            }
            else
            {
                hexIcon.SetActive(false);
            }

            if (i == currentPlanet)
            {
                // The current planet gets a freshly instantiated marker, not its existing icon; it
                // is what AnimateCR moves.
                currentTransform = AddHexedIcon(go, currentIconPrefab, currentIconScale).transform;
                initial = currentTransform;
                addedicons.Add(currentTransform.gameObject);
            }

            i++;
        }
    }

    void RecursivelySetDrawLayer(Transform t, string sortingLayer)
    {
        Renderer r = t.GetComponent<Renderer>();
        if (r)
        {
            r.sortingLayerName = sortingLayer;
            if (t.gameObject.name.Contains("Grid"))
            {
                r.sortingOrder = 0;
            }

            if (t.gameObject.name.Contains("Orbit"))
            {
                // Each orbit renderer gets its own material instance so its phase can be animated
                // separately.
                Material m = MyUtil.InstantiateMaterial((MeshRenderer)r);
                orbitMaterials.Add(m);
                
                m.SetFloat("phase", 1);
                r.sharedMaterial.renderQueue = 3000;
                r.sortingOrder = 10;
            }
            if (t.gameObject.name.Contains("Planet"))
            {
                r.sortingOrder = 20;
            }
            // Checked last so it overrides the "Planet" order of 20, since these names also
            // contain "Planet".
            if (t.gameObject.name.Contains("CurrentPlanet") || t.gameObject.name.Contains("hexedPlanet"))
            {
                r.sortingOrder = 30;
            }
        }
        foreach (Transform c in t)
        {
            RecursivelySetDrawLayer(c, sortingLayer);
        }
    }

    GameObject AddHexedIcon(GameObject go, GameObject prefab, float iconScale)
    {
        GameObject hexedPlanet = Instantiate(prefab) as GameObject;
        hexedPlanet.transform.SetParent(mapObjects);
        hexedPlanet.transform.position = go.transform.position;
        hexedPlanet.transform.localScale = new Vector3(iconScale, iconScale, iconScale);
        // Vector3.left * 90 gives Euler angles (-90, 0, 0), a tilt about the X axis.
        hexedPlanet.transform.localRotation = Quaternion.Euler(Vector3.left * 90f);

        return hexedPlanet;
    }

    public IEnumerator PhaseInCR()
    {
        var p = new MyUtil.Progress(1, false, true, true, false);
        while(!p.finished)
        {
            // Scales the grid with progress; for example, fraction 0.5 gives sizeX 0.385 with the
            // default of 0.77.
            gridMaterial.SetFloat("sizeX", p.fraction * defaultSizeX);
            gridMaterial.SetFloat("sizeY", p.fraction * defaultSizeY);

            bool flipped = false;
            foreach(Material orbitMaterial in orbitMaterials)
            {
                // Alternate orbit materials are offset by -3, so neighbouring orbits get phases
                // 1+f and -2+f.
                orbitMaterial.SetFloat("phase", 1 + p.fraction + (flipped ? -3 : 0));
                flipped = !flipped;
            }
            yield return null;
        }

        BuildIcons();

    }

    public IEnumerator PhaseOutCR()
    {

        foreach (GameObject go in gos)
        {
            go.SetActive(false);
        }

        foreach (GameObject icon in addedicons)
        {
            icon.SetActive(false);
        }

        // The flags passed here differ from those in PhaseInCR.
        var p = new MyUtil.Progress(1, false, false, false, false);
        bool flipped = false;
        while (!p.finished)
        {
            // At fraction 1 the factor is 1 - 1.1 = -0.1, so the grid collapses slightly past
            // zero.
            gridMaterial.SetFloat("sizeX", (1-p.fraction*1.1f) * defaultSizeX);
            gridMaterial.SetFloat("sizeY", (1 - p.fraction * 1.1f) * defaultSizeY);

            flipped = false;
            foreach (Material orbitMaterial in orbitMaterials)
            {
                orbitMaterial.SetFloat("phase", 1 + (1 - p.fraction) + (flipped ? -3 : 0));
                flipped = !flipped;
            }
            yield return null;
        }
        gridMaterial.SetFloat("sizeX", -0.1f * defaultSizeX);
        gridMaterial.SetFloat("sizeY", -0.1f * defaultSizeY);

        flipped = false;
        foreach (Material orbitMaterial in orbitMaterials)
        {
            // Final phases are 0.00001 and -0.99999 on alternate orbit materials.
            orbitMaterial.SetFloat("phase", 0.00001f + (flipped ? -1 : 0));
            flipped = !flipped;
        }
    }


    public float initialWait;
    public float endWait;
    public float moveTime;

    public IEnumerator AnimateCR(bool skippable = false)
    {
        // Needs BuildIcons to have set both the marker and a target; otherwise it waits one frame
        // and stops.
        if(!currentTransform || !target)
        {
            yield return null;
            yield break;
        }

        
        if(skippable)
        {
            yield return StartCoroutine(MyUtil.SkippableWait(initialWait, false));
        }
        else
        {
            yield return new WaitForSeconds(initialWait);
        }

        if(firstHexIcon)
        {
            firstHexIcon.SetActive(false);
        }


        SpriteRenderer sr = currentTransform.GetComponent<SpriteRenderer>();

        // Waits for the marker's sprite to turn off and then on again, so the move starts on a
        // visible frame.
        while (sr.enabled)
        {
            yield return null;
        }
        while (!sr.enabled)
        {
            yield return null;
        }

        // The flasher is paused during the move and re-enabled afterwards.
        currentTransform.GetComponent<MeshFlasher>().enabled = false;

        var p = new MyUtil.Progress(moveTime, false, skippable, true, true);
        while (!p.finished)
        {
            float t = Mathf.SmoothStep(0, 1, p.fraction);
            // Blends toward the target using a SmoothStep weight; at the end of progress, t is 1
            // and the marker sits exactly on the target.
            currentTransform.position = initial.position * (1 - t) + target.position * t;
            yield return null;
        }
        currentTransform.GetComponent<MeshFlasher>().enabled = true;

        if (skippable)
        {
            yield return StartCoroutine(MyUtil.SkippableWait(endWait, true));
        }
        else
        {
            yield return new WaitForSeconds(endWait);
        }
    }
 
    public float volume = 0.5f;

    public float startTime;
    public float endTime;

    public float charDelay;
    public int minChars;

    public IEnumerator AddText_CR(string str, bool skippable = true)
    {

        // Clears any earlier skip request so that only a skip made during this text counts.
        MyUtil.SkipWaitFlag = false;
        AudioSource src = HexControl.instance.PlaySoundEffect(HexControl.instance.clip_map_text_appear, volume, 1f);
        
        // startTime and endTime are compared with the sound's playback position in samples.
        while (src.timeSamples < startTime)
        {
            yield return null;
        }

        int remaining = str.Length;

        foreach(char c in str)
        {
            text.text += c;
            remaining = remaining - 1;

            // While a skip is active on skippable text, the remaining characters are added in the
            // same frame with no sound syncing.
            if(!(MyUtil.SkipWaitFlag && skippable))
            {
                yield return new WaitForSeconds(charDelay);

                if (src.timeSamples > endTime || src.isPlaying == false)
                {
                    // The sound restarts only if at least minChars are left. For example, with
                    // minChars 3 and 2 characters remaining, typing continues without a new sound.
                    if(remaining >= minChars)
                    {
                        // wait for sound to finish before restarting
                        while (src.isPlaying)
                        {
                            yield return null;
                        }

                        src = HexControl.instance.PlaySoundEffect(HexControl.instance.clip_map_text_appear, volume, 1f);

                        while (src.timeSamples < startTime)
                        {
                            yield return null;
                        }
                    }
                }
            }
        }
        // A fixed half-second pause after the last character.
        yield return new WaitForSeconds(0.5f);
    }

    public void AddTextInstant(string str)
    {
        text.text += str;
    }
    public void ClearText()
    {
        text.text = string.Empty;
    }
}
