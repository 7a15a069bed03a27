/*
 * Swings a leaderboard panel into view, fetches three Oculus leaderboard pages one after another,
 * and builds a nine-row name and score table for the selected page. Start runs both coroutines
 * side by side. The fetch fills scoreData by request index, and the swing ends by calling
 * BuildScoresTable. A build may run before its data arrives and show placeholders; Update then
 * rebuilds once the current view's data is received. Clicking the panel moves through the views,
 * and wrapping past the last one calls HexControl's reload instead of building.
 */
using UnityEngine;
using System.Collections;
using MyExtensions;
using Oculus.Platform;
using Oculus.Platform.Models;
using UnityEngine.UI;

public class ScoresAnimation : MonoBehaviour
{
    public GameObject panel;
    public GameObject canvas;
    public GameObject textPrefab;
    public Text viewHeading;
    public Transform panelRotator;
    public Transform entriesAnchor;
    public bool unscaledMode;
    public AnimationCurve rotateInCurve;
    public float rotateDuration;
    public bool done;
    private bool hasArrived = false;


    /// <summary>
    /// received is set only on a successful response, and list then holds the returned entries.
    /// </summary>
    struct ScoreData
    {
        public bool received;
        public LeaderboardEntryList list;
    }
    const int numScoreRequests = 3;
    /// <summary>
    /// Slot index equals the request id: 0 is the global page centred on the viewer, 1 is friends
    /// centred on the viewer, and 2 is the global top page.
    /// </summary>
    ScoreData[] scoreData = new ScoreData[numScoreRequests];

    /// <summary>
    /// Selects both the scoreData slot and the viewHeadings entry; it stays in 0..2 because
    /// OnPanelClick wraps it.
    /// </summary>
    int currentReqView;
    public float flashPeriod = .5f;

    public float spacing;
    public float start;
    public float waitPeriod;
    public Vector3 namesStartPos;
    public Vector3 scoresStartPos;

    public string[] viewHeadings;

    void Start()
    {
        StartCoroutine(ScoreTableFetch_CR());
        StartCoroutine(AnimCR());

    }

    /// <summary>
    /// Only the first build waits for data; builds from clicks or from Update proceed at once.
    /// </summary>
    bool waitedOnce = false;
    bool builtWithData = false;
    void Update()
    {
        // Rebuilds once the current view's data arrives after a build that had none; the panel's
        // swing-in ends with the first build. builtWithData
        // stops repeat rebuilds, and the buildingScoreTable check avoids starting a second build
        // alongside a running one.
        if(hasArrived && !builtWithData 
          && scoreData[currentReqView].received
            && !buildingScoreTable)
        {
            Debug.Log("have data now - build again");
            BuildScoresTable();
        }
    }

    private void SetupVisibility()
    {
    }
    private void SetupSwingVisibility()
    {
    }
    IEnumerator AnimCR()
    {
        SetupSwingVisibility();
        MyUtil.Progress p = new MyUtil.Progress(rotateDuration, unscaledMode);
        while (!p.finished && !done)
        {
            // The angle goes from 0 to -180 times the curve value, so t = 0.5 gives -90 degrees.
            // Setting done ends the swing early.
            float t = rotateInCurve.Evaluate(p.fraction);
            panelRotator.localRotation = Quaternion.Euler(new Vector3(
                    0,
                    -t * 180,
                    0));
            yield return null;
        }
        // Snaps to the resting rotation even when the loop was cut short by done.
        panelRotator.localRotation = Quaternion.Euler(new Vector3(
                0,
                0,
                0));
        // Update may rebuild only after this, so nothing rebuilds during the swing.
        hasArrived = true;
        BuildScoresTable();
    }

    void ScoreTableCallback(Message<LeaderboardEntryList> msg, int rqId)
    {
        Debug.Log("Have result "+rqId);

        // On error the slot stays unreceived, so SetEntry keeps showing "?" and "0" for that view.
        if (msg.IsError)
        {
            Debug.LogError("Error getting leader board");
        }
        else
        {
            scoreData[rqId].received = true;
            scoreData[rqId].list = msg.Data;
            Debug.LogFormat("Count = {0}. first = {1}", scoreData[rqId].list.Count, (scoreData[rqId].list.Count == 0)? "-" : scoreData[rqId].list[0].User.OculusID);
        }
    }
    IEnumerator FetchScores(int rqId,LeaderboardFilterType type, LeaderboardStartAt startat)
    {
        Debug.Log("FetchScores");
        int r = rqId;
        // Asks for 9 entries, matching the 9 rows BuildScoresTable_CR creates.
        var req = Leaderboards.GetEntries("INFINITE_PLAY", 9, type, startat);
        // A null request ends this coroutine at once, leaving the slot unreceived, and fetching
        // moves on.
        if (req != null)
        {
            Debug.Log("Have req");
            bool answered = false;
            // answered is set after the callback even on error, so the waiting loop always ends
            // once the request completes and the next fetch can start.
            req.OnComplete((Message<LeaderboardEntryList> msg)=> { ScoreTableCallback(msg, r); answered = true; });
            while (!answered)
            {
                yield return null;
            }
         }
    }


    IEnumerator ScoreTableFetch_CR()
    {
        Debug.Log("ScoreTableFetch_CR");

        MyUtil.Progress p = new MyUtil.Progress(3,false);
        // Fetching starts once AppState has no score write pending, or when this Progress
        // finishes, whichever comes first.
        while (!p.finished && AppState.instance.scoreWritePending)
        {
            yield return null;
        }
        int rqId = 0;
        // The three requests run strictly in sequence, each one waiting for the previous request
        // to be answered.
        yield return StartCoroutine(FetchScores(rqId, LeaderboardFilterType.None, LeaderboardStartAt.CenteredOnViewer));
        rqId++;
        yield return StartCoroutine(FetchScores(rqId, LeaderboardFilterType.Friends, LeaderboardStartAt.CenteredOnViewer));
        rqId++;
        yield return StartCoroutine(FetchScores(rqId, LeaderboardFilterType.None, LeaderboardStartAt.Top));
        rqId++;
    }

    [ContextMenu("Build Score Table")]
    public void BuildScoresTable()
    {
        StartCoroutine(BuildScoresTable_CR());
    }
    bool buildingScoreTable;
    public IEnumerator BuildScoresTable_CR()
    {
        // Stays true through the row-by-row delays, which keeps Update from starting a second
        // build.
        buildingScoreTable = true;

        // If a click changes currentReqView mid-build, this build stops waiting and stops adding
        // rows, leaving the build started by the click to fill the table.
        int buildingView = currentReqView;
        Debug.Log("BuildScoresTable_CR");
        
        if (entriesAnchor)
        {
            // Clears the old table right away, so it is gone during the wait for data.
            Destroy(entriesAnchor.gameObject);
            entriesAnchor = null;
        }

        if (!waitedOnce)         // give the data a chance to arrive
        {
            MyUtil.Progress p = new MyUtil.Progress(4, false);
            // Ends when data arrives, when the Progress finishes, or when the view changes.
            while (!p.finished && buildingView == currentReqView)
            {
                if (scoreData[currentReqView].received)
                    break;
                yield return null;
            }
            waitedOnce = true;
        }
        Debug.Log("waited done");
        Vector3 namePosition = namesStartPos;
        Vector3 scoresPosition = scoresStartPos;
        // Sampled after the wait: false means placeholders were shown, and Update will rebuild
        // when the data lands.
        builtWithData = scoreData[currentReqView].received;
        Debug.Log("builtWithData = " + builtWithData);

        // Removes any table another build created while this one was waiting.
        if (entriesAnchor)
        {
            Destroy(entriesAnchor.gameObject);
            entriesAnchor = null;
        }
        entriesAnchor = new GameObject().transform;
        // worldPositionStays false keeps the new anchor's local layout relative to the canvas.
        entriesAnchor.SetParent(canvas.transform,false);


        {
            for (int i = 0; (i < 9) && (buildingView == currentReqView); i++)
            {
                GameObject go = GameObject.Instantiate(textPrefab);
                go.transform.SetParent(entriesAnchor);
                go.transform.Reset();
                // Row i sits at the start y plus i times spacing; with spacing 30, row 2 is 60
                // above the start.
                namePosition.y = namesStartPos.y + i * spacing;
                go.transform.localPosition = namePosition;
                go.transform.localScale = Vector3.one;
                Text nameText = go.GetComponent<Text>();

                go = GameObject.Instantiate(textPrefab);
                go.transform.SetParent(entriesAnchor);
                go.transform.Reset();
                scoresPosition.y = scoresStartPos.y + i * spacing;
                go.transform.localPosition = scoresPosition;
                go.transform.localScale = Vector3.one;
                Text scoreText = go.GetComponent<Text>();

                SetEntry(nameText, scoreText, i);
                // Rows appear one at a time, waitPeriod apart.
                yield return new WaitForSeconds(waitPeriod);
            }
        }


        buildingScoreTable = false;
    }

    /// <summary>
    /// Three cases: no data gives "?" and "0", an index past the list gives blanks, and otherwise
    /// it shows "rank.  OculusID" and the score.
    /// </summary>
    private void SetEntry(Text name, Text score,int index)
    {
        Debug.LogFormat("SetEntry {0} {1}",currentReqView,index);
        ScoreData sd = scoreData[currentReqView];
        if(!sd.received)
        {
            Debug.LogFormat("SetEntry Not rx", currentReqView, index);

            name.text = "?";
            score.text = "0";
        }
        else if(sd.list.Count <= index)
        {
            Debug.LogFormat("SetEntry o of range", currentReqView, index);
            name.text = string.Empty;
            score.text = string.Empty;
        }
        else
        {
            name.text = sd.list[index].Rank.ToString() + ".  " + sd.list[index].User.OculusID;
            score.text = sd.list[index].Score.ToString();
        }
    }

    public void OnPanelClick()
    {
        // Only indices 1 and 2 reach viewHeadings here, so it needs at least three entries.
        currentReqView++;
        if (currentReqView == numScoreRequests)
        {
            currentReqView = 0;
            // The wrap does not rebuild the table; view 0 is left to whatever MenuItem_Reload
            // does.
            HexControl.instance.MenuItem_Reload();
        }
        else
        {
            // Resetting this lets Update rebuild again if the new view's data arrives after this
            // build.
            builtWithData = false;
            viewHeading.text = viewHeadings[currentReqView];
            BuildScoresTable();
        }

    }
}
