/*
 * Places the object at endPos plus srcDir times approachCurve at the current progress fraction,
 * times scale, and does this on every frame. Init or Restart creates the progress that CalcPos
 * reads. Init also positions the object at once, while Restart waits for the next Update.
 */
using UnityEngine;

public class FlyIn : MonoBehaviour
{
    public Vector3 endPos;
    public Vector3 srcDir;
    public float duration;
    public float scale;

    public AnimationCurve approachCurve;

    private MyUtil.Progress prog;

    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        CalcPos();
    }

    public void Init()
    {
        prog = new MyUtil.Progress(duration, false, false);
        CalcPos();
    }

    private void CalcPos()
    {
        transform.position = endPos + srcDir * approachCurve.Evaluate(prog.fraction) *scale;
    }

    public bool IsFinished()
    {
        return prog.finished;
    }

    [ContextMenu("Restart")]
    public void Restart()
    {
        prog = new MyUtil.Progress(duration, false, false);
    }
}
