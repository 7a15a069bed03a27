/*
 * Starts a game from the menu: StartGame turns a one-based stage into its first level, then a
 * coroutine hides the cursors, fades out, waits for full fade and loads the HexGame scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class MainMenu : MonoBehaviour {
    public OVRScreenFade2 fader;
    int chosenLevel;

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
    public void StartGame(int stage) {
        chosenLevel = HexControl.GetFirstLevelOfStage(stage-1);
        StartCoroutine(StartGameEnumerator());
    }

    public IEnumerator StartGameEnumerator() {
        Debug.Log("Starting level " + chosenLevel);

        HexControl.instance.alwaysHideCursor = true;
        HexControl.instance.UpdateCursors();

        fader.FadeOut(1);

        while (fader.currentAlpha < 1) {
            yield return null;
        }

        // Set before the scene load so the new scene can read which level to start.
        AppState.instance.levelToLoad = chosenLevel;
        Application.LoadLevel("HexGame");
    }
}
