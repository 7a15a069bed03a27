/*
 * Blinks a mesh or sprite renderer, or else a Canvas, on and off using the durations in periods,
 * and plays audioSource each time it turns on.
 */
using UnityEngine;
using System.Collections;

public class MeshFlasher : MonoBehaviour {

    Canvas c;

    Renderer mr;
    
    // Use this for initialization
    void Start () {
        mr = GetComponent<MeshRenderer>();

        if (mr == null)
            mr = GetComponent<SpriteRenderer>();

        c = GetComponent<Canvas>();

        // OnEnable has already started one on the first enable; this one replaces it.
        StopAllCoroutines();
        StartCoroutine(flasher());
    }

    public float[] periods;
    public AudioSource audioSource;

    void OnEnable() {
        StartCoroutine(flasher());
    }

    void Update () {
    }


    void SetEnabled(bool b) {
        if (mr)
            mr.enabled = b;
        else if (c)
            c.enabled = b;

        if (b && audioSource)
            audioSource.Play();
    }

    /// <summary>
    /// periods must not be empty. Durations are used in turn, alternating on and off: with [1,2,3]
    /// it shows for 1, hides for 2, shows for 3, hides for 1, and so on.
    /// </summary>
    IEnumerator flasher () {
        yield return null;
        SetEnabled(true);
        int n = periods.Length;
        int i = 0;
        // Loop continuously
        while (true) {
            yield return new WaitForSeconds(periods[i]);
            // Disabling the component does not stop a running coroutine, so enabled is checked
            // after every wait.
            if (!enabled)
                break;
            i = (i+1)%n;
            
            SetEnabled(false);
            yield return new WaitForSeconds(periods[i]);
            if (!enabled)
                break;
            i = (i+1)%n;
            SetEnabled(true);
        }
    }
}
