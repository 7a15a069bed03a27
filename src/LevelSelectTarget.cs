/*
 * Drives one level-select panel: Init stores its stage and labels it, OnClick starts what the
 * stage stands for, and Start plays the panel sound after 1.93 seconds. Stages up to unlockedStage
 * show the given title or a sysNames entry; later stages are locked, hide their text and ignore
 * clicks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectTarget : MonoBehaviour {
    int stage;
    AppState appState;

    static string[] sysNames = new string[] { "ONE", "TWO", "THREE", "FOUR", "FIVE", "FINAL" };

    bool locked;

    // Use this for initialization
    IEnumerator Start () {
        yield return new WaitForSeconds(1.93f);
        HexControl.instance.PlaySoundEffect(HexControl.instance.clip_panel_appear, transform.position, null, 1.0f);
    }
	
	// Update is called once per frame
	void Update () {
	}

    public void Init(int stage, AppState appState, string title) {
        this.stage = stage;
        this.appState = appState;

        var textObj = transform.Find("Canvas/Text").GetComponent<Text>();
        var imageObj = transform.Find("Canvas/Image").gameObject;

        // A negative stage needs a non-null title, since the fallback indexes sysNames by stage.
        if (stage <= appState.unlockedStage) {
            if (title != null)
                textObj.text = title;
            else {
                textObj.text = string.Format("{0}", sysNames[stage]);
            }

            imageObj.SetActive(false);
        } else {
            locked = true;
            textObj.enabled = false;
        }
    }

    public void SetImage(Sprite sprite) {
        var textObj = transform.Find("Canvas/Text").GetComponent<Text>();
        var imageObj = transform.Find("Canvas/Image").gameObject;

        textObj.enabled = false;
        imageObj.SetActive(true);
        imageObj.GetComponent<Image>().sprite = sprite;
    }


    public void OnClick() {
        if (!locked && !HexControl.instance.JustOutOfMenu()) {
            // -1 summons the menu and -2 starts infinite mode from stage 1; any other stage loads
            // with infinite mode cleared.
            if (stage == -1) {
                HexControl.instance.SummonMenu(true);
            } else if (stage == -2) {
                AppState.instance.infiniteMode = true;
                HexControl.instance.LoadStage(1);
            } else {
                AppState.instance.infiniteMode = false;
                HexControl.instance.LoadStage(stage);
            }
        }
    }
}
