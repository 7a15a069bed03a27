/*
 * Flips an object into view during an intro animation timed by IntroControl's animTime. doReset
 * hides the renderer, removes any FlyAway component, reactivates the object at its starting
 * position and sets a delay of order*0.05. Update then turns it about the world y axis at 800
 * degrees per unit of scaled time, shows it past 90 degrees and stops at 180; objects with
 * faceFoward set never turn.
 */
using UnityEngine;

public class IntroRotator : MonoBehaviour {
    IntroControl control;

    public bool faceFoward = true;
    int xv;
    int yv;
    float delay;

    Quaternion initQ;

    public int order;

    [HideInInspector]
    public float speed = 1.0f;

    Vector3 initialPos;
    bool rotationDone = false;
    private float startTime;

    // Use this for initialization
    void Start () {
        initialPos = transform.position;

        control = FindObjectOfType<IntroControl>();

        initQ = transform.rotation;

        float size = 0.1f;
        float sizeX = size*HexControl.root3/2;
	}
	
	// Update is called once per frame
	void Update () {
        if (!faceFoward) {
            // The delay is subtracted after scaling by speed: with speed 1 and order 4 the turn
            // starts 0.2 after reset and finishes 0.225 later.
            float time = (control.animTime - startTime)*speed - delay;

            int coef = 800;
            if (time > 0 && !rotationDone) {
                // Rotate around y axis faster and faster
                float yRot = time*coef;
                yRot = Mathf.Min(yRot, 180);
                transform.rotation = Quaternion.Euler(Vector3.up * yRot) * initQ;

                if (yRot > 90) {
                    GetComponent<MeshRenderer>().enabled = true;
                }

                if (yRot >= 180) {
                    rotationDone = true;
                }
            }
        }
    }

    public void doReset() {
        rotationDone = false;
        startTime = control.animTime;
        delay = order*0.05f;

        GetComponent<MeshRenderer>().enabled = false;

        FlyAway flyaway = this.GetComponent<FlyAway>();
        if (flyaway) {
            flyaway.speed = 0.0f;
            Destroy(flyaway);
        }

        gameObject.SetActive(true);
        transform.position = initialPos;
    }
}
