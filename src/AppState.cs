using UnityEngine;
using System.Collections;
using System;

using System.Collections.Generic;

using System.Linq;

using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

// All Static Data for entire application!
// manage which scene should be playing
// keep track of current gameplay state
public class AppState : MonoBehaviour
{
	
	private const string unlockedStageKeyName = "UNLOCKED_STAGE";
    private const string hardModeUnlockedKeyName = "HARD_MODE_UNLOCKED";
    private const string infiniteModeUnlockedKeyName = "INF_MODE_UNLOCKED";
    private const string infiniteModeTriedKeyName = "INF_MODE_TRIED";
    private const string hardmodeActiveKeyName = "HARD_MODE_ACTIVE";
    private const string attemptsAtLatestStageKeyName = "ATTEMPTS_AT_LATEST_STAGE";
    private const string maxLocalScoreKeyName = "MAX_LOCAL_SCORE";
    private const string moreDifficultExperimentKeyName = "EXPERIMENT";

    public const string leaderboard = "INFINITE_PLAY";
	public const string appID = "YOUR_OCULUS_APP_ID";

    public int levelToLoad;
	public int unlockedStage;
	public bool levelSelect = true;
	public bool useSavedProgress = true;
	public bool skipTutorial;
    public bool hardModeUnlocked;
    public bool hardModeActive;
    public bool infiniteMode;
    public bool infiniteModeUnlocked;
    public bool infiniteModeTried;
    public bool experimentMoreDifficult;

    public int maxLocalScore;

	public bool[] powerupUsed = new bool[HexControl.numPowerUpTypes];
	public bool[] powerupRemindSeenThisSession = new bool[HexControl.numPowerUpTypes];
	[System.NonSerialized]
	public bool UseAPowerUpMessageUsed;

	[System.NonSerialized]
	public bool ConnectTopBottomMessageUsed;

	[System.NonSerialized]
	public bool youreStuckMessageUsed = false;

    [System.NonSerialized]
    public bool startingNewGame = false;

    public static AppState instance;
    public bool scoreWritePending = false; //true until write to leaderboard is complete.

    private int attemptsAtLatestStage;

    private bool tryToWriteScoreCoroutineActive = false;

    // Use this for initialization
    void Start ()
	{
		if(AppState.instance != null)
		{
			// Don't need anymore, unloading this
			Destroy(gameObject);
			return;
		}

		// Only hit once at beginning of game
		instance = this;

		DontDestroyOnLoad(this);

		// This sets the App to standard CPU/GPU speeds, should be set elsewhere for different gameplay
		Singleton<CPUGPUSpeedManager>.Instance.SetAppClockLevels (2, 2);

		LoadState();

		SetPowerUpsUnused ();

        GoogleAnalytics.StartTracking();

    }

	void SetPowerUpsUnused()
	{
		for (int i = 0; i < HexControl.numPowerUpTypes; i++) {
			powerupUsed[i] = false;
		powerupRemindSeenThisSession [i] = false;
		}
	}

	void OnLevelWasLoaded(int level) {
		// Check for reentry into game, loading save values
		if(level == 0 && instance == this)
		{
			LoadState();
		}
	}

	public void RegisterStageAttempt() {

		attemptsAtLatestStage++;
        PlayerPrefs.SetInt(attemptsAtLatestStageKeyName, attemptsAtLatestStage);
        PlayerPrefs.Save();

	}

	public void LoadState()
	{
		// If we checked to use whatever was saved in PlayerPrefs
		if (useSavedProgress) {
			unlockedStage = PlayerPrefs.GetInt (unlockedStageKeyName, 0);
            hardModeUnlocked = PlayerPrefs.GetInt(hardModeUnlockedKeyName, 0) > 0;
            infiniteModeUnlocked = PlayerPrefs.GetInt(infiniteModeUnlockedKeyName, 0) > 0;
            infiniteModeTried = PlayerPrefs.GetInt(infiniteModeTriedKeyName, 0) > 0;
            hardModeActive = PlayerPrefs.GetInt(hardmodeActiveKeyName, 0) > 0;
            attemptsAtLatestStage = PlayerPrefs.GetInt (attemptsAtLatestStageKeyName, 0);

            maxLocalScore = Mathf.Max(PlayerPrefs.GetInt(maxLocalScoreKeyName, 0), maxLocalScore);

            if (PlayerPrefs.HasKey(moreDifficultExperimentKeyName))
            {
                experimentMoreDifficult = PlayerPrefs.GetInt(moreDifficultExperimentKeyName, 0) > 0;
            }
            else
            {
                experimentMoreDifficult = UnityEngine.Random.Range(0f, 1f) > .5f;
                PlayerPrefs.SetInt(moreDifficultExperimentKeyName, experimentMoreDifficult? 1 : 0);
                PlayerPrefs.Save();
            }

            // if you've unlocked something, skip tutorial and go to level select screen
            if (unlockedStage > 0)
			{
				skipTutorial = true;
				levelSelect = true;
			}
			else // no unlocked stages, go to tutorial, no level select
			{
				skipTutorial = false;
				levelSelect = false;
			}
		}
	}

	public void SetUnlockedStage(int s)
	{

		if (s > unlockedStage) {
			unlockedStage = s;
			attemptsAtLatestStage = 0;

			PlayerPrefs.SetInt(unlockedStageKeyName, unlockedStage);
			PlayerPrefs.SetInt (attemptsAtLatestStageKeyName, attemptsAtLatestStage);
			PlayerPrefs.Save();

		}

	}

    public void EraseAndReset(bool swapmode)
    {
        if (hardModeUnlocked && swapmode)
        {
            hardModeActive = !hardModeActive;
        }
        unlockedStage = 0;

        PlayerPrefs.SetInt(hardmodeActiveKeyName, hardModeActive? 1:0);
        PlayerPrefs.SetInt(attemptsAtLatestStageKeyName, 0);
        PlayerPrefs.SetInt(unlockedStageKeyName, unlockedStage);
		PlayerPrefs.Save();

		skipTutorial = false;
		levelSelect = false;

		infiniteMode = false;

		ConnectTopBottomMessageUsed = false;
	    levelToLoad = 0;

		UseAPowerUpMessageUsed = false;
		SetPowerUpsUnused ();
    }

    public void UnlockHardMode()
    {
        hardModeUnlocked = true;

        PlayerPrefs.SetInt(hardModeUnlockedKeyName, 1);
        PlayerPrefs.Save();
    }

    public void UnlockInfMode()
    {
        infiniteModeUnlocked = true;

        PlayerPrefs.SetInt(infiniteModeUnlockedKeyName, 1);
        PlayerPrefs.Save();
    }


    public void SetInfModeTried()
    {
        infiniteModeTried = true;

        PlayerPrefs.SetInt(infiniteModeTriedKeyName, 1);
        PlayerPrefs.Save();
    }

    public void LogEvent(string name, int n = 0, string label = "")
    {
        try
        {
            string nameprefix = experimentMoreDifficult ? "B_" : "A_";
            Debug.Log(string.Format("Analytics event: {0} = {1}", nameprefix + name, n));
            GoogleAnalytics.Client.SendEventHit("Standard", nameprefix + name, label, n);
        }
        catch { }
    }

    public void RegisterScore(int score)
    {
        if(score > maxLocalScore)
        {
            maxLocalScore = score;
            PlayerPrefs.SetInt(maxLocalScoreKeyName, maxLocalScore);
            PlayerPrefs.Save();
        }

        Oculus.Platform.Request req = Oculus.Platform.Leaderboards.WriteEntry(leaderboard, maxLocalScore, null, false);
        if(req != null)
        {
            scoreWritePending = true;
            req.OnComplete((Oculus.Platform.Message msg) =>
                {
                    scoreWritePending = false;
                    if (msg.IsError)
                    {
                        Debug.LogError("Failed to write score");
                        Debug.LogError(msg.GetError());
                        // start a coroutine to keep trying to write - if we're in a situation where that might work
                        // for example, it fails often when you just switch on a phone
                        // not sure why, but might be something to do with iffy internet at that point
                        // can't tell a good situation from a bad situation though, we'll just always retry if we fail (up to some reasonable limit)
                        // catch is, there's no cancel request, so if we want the user to be able to cancel, we need to do it ourself
                        if(!tryToWriteScoreCoroutineActive)
                        {
                            StartCoroutine(TryToWriteMaxScore());
                        }
                    }
                });
        }
    }

    bool TryToWriteMaxScore_done;
    bool TryToWriteMaxScore_waiting;
    IEnumerator TryToWriteMaxScore(){
        Debug.LogError("TryToWriteMaxScore Start");
        tryToWriteScoreCoroutineActive = true;
        do{
            Debug.LogError("TryToWriteMaxScore Attempt");
            TryToWriteMaxScore_waiting = true;
            TryToWriteMaxScore_done = false;
            Oculus.Platform.Request req = Oculus.Platform.Leaderboards.WriteEntry(leaderboard, maxLocalScore, null, false);
            if(req != null){
                Debug.LogError("TryToWriteMaxScore Request submitted");
                req.OnComplete((Oculus.Platform.Message msg) =>
                    {
                        Debug.LogError("TryToWriteMaxScore Response");
                        if (msg.IsError)
                        {
                            Debug.LogError("Failed to write score (from CR)");
                            Debug.LogError(msg.GetError());
                        }
                        else{
                            TryToWriteMaxScore_done = true;
                        }
                        TryToWriteMaxScore_waiting = false;
                    });
                while(TryToWriteMaxScore_waiting){
                    yield return new WaitForSeconds(1f);
                }
                Debug.LogError("TryToWriteMaxScore Response carrying on");
                if(TryToWriteMaxScore_done) break;
            }
            yield return new WaitForSeconds(10f);
        }while(!TryToWriteMaxScore_done );
        tryToWriteScoreCoroutineActive = false;
        Debug.LogError("TryToWriteMaxScore Done");
    }

    public int GetStageAttempts()
    {
        return attemptsAtLatestStage;
    }

    internal int EncodeStageOrLevel(int stage)
    {
        if (infiniteMode)
        {
            return 2000;
        }

        if (hardModeActive)
        {
            return stage + 1000;
        }

        return stage;
    }

}
