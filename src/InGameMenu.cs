/*
 * Builds a gaze-clickable in-game menu out of FloatingText lines and runs the chosen action.
 * Coroutines spawn the lines one at a time, each a fixed step further from the last. The main
 * menu, the erase-data confirmation and the quit confirmation are all built this way. A click goes
 * through ClickCallBack, which starts ClearAndAct. ClearAndAct fades out and destroys every
 * spawned line, then calls the matching HexControl method or rebuilds another menu. The
 * textObjects list, the position cursor and currentLine are shared by every builder, so only one
 * menu should be built at a time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class InGameMenu : MonoBehaviour {

    public GameObject textLinePrefab;
    public AudioClip clip_lineClear;
    public float interLineDelay;
    /// <summary>
    /// Counts lines spawned in the current menu. SpawnLine uses its parity to alternate the text
    /// direction.
    /// </summary>
    int currentLine;
    public Vector3 step;
    HexControl hexControl;
    /// <summary>
    /// Local position for the next spawned line. Each menu builder resets it to zero, and SpawnLine
    /// advances it by step.
    /// </summary>
    Vector3 position;
    public bool swapmode;

    List<FloatingText> textObjects = new List<FloatingText>();

    /// <summary>
    /// Action ids passed to SpawnLine and dispatched in ClearAndAct. An id of -1 marks a heading
    /// line that cannot be clicked.
    /// </summary>
    static int CONTINUE_ID = 0;
    static int CONTROLS_ID = 4;
    static int RESTART_ID = 1;
    static int MAIN_MENU_ID = 2;
    static int QUIT_ID = 3;
    static int RESET_ID = 5;

    static int ERASE_YES_ID = 6;
    static int ERASE_NO_ID = 7;

    static int QUIT_YES_ID = 8;
    static int QUIT_NO_ID = 9;

    static int MENU_TITLE = 10;

    /// <summary>
    /// Time.unscaledTime of the last accepted click. ClickCallBack uses it to ignore clicks that
    /// come within 0.3 s of each other.
    /// </summary>
    float lastClickTime;
    /// <summary>
    /// True while ClearAndAct is fading out and destroying lines. ClickCallBack ignores clicks
    /// during that time, so a second action cannot start halfway through.
    /// </summary>
    bool clearingMenu;

    /// <summary>
    /// Incremented each time the "Menu" title line is clicked. It is reset to zero whenever the
    /// component is enabled.
    /// </summary>
    public int clickedOnTitle;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnEnable()
    {
        hexControl = HexControl.instance;
        clickedOnTitle = 0;
        // Each time the component is enabled, the main menu is rebuilt from scratch.
        StartCoroutine(SpawnMenuLines());
    }

    IEnumerator SpawnMenuLines()
    {
        currentLine = 0;
        position = new Vector3(0, 0, 0);

        // Waits one frame before the fader is touched and the first line is spawned.
        yield return null;
        hexControl.fader.SetFadeLevel(0);

        Debug.Log("SpawnMenuLines");
        SpawnLine("Menu", MENU_TITLE);
        // Adds half a step of extra gap after the title. With a step of (0,-1,0), the title sits
        // at 0, the first option at -1.5 and the next at -2.5.
        position+= step / 2;
        yield return StartCoroutine(MyUtil.WaitUnscaledTime(0.3f));

        // In level select, swapmode turns Continue into Back and offers a new game in the opposite
        // difficulty. Quit is left out in swapmode.
        if (AppState.instance.levelSelect)
        {
            SpawnLine(swapmode ? "Back" : "Continue", CONTINUE_ID);
            yield return StartCoroutine(MyUtil.WaitUnscaledTime(0.1f));
            if(swapmode)
			{
				if(AppState.instance.hardModeActive)
				{
					SpawnLine("Start New Easy Game", RESET_ID);
				}
				else
				{
					SpawnLine("Start New Hard Game", RESET_ID);
				}
			}
			else
			{
				SpawnLine("Start New Game", RESET_ID);
			}

            if (!swapmode)
            {
                yield return StartCoroutine(MyUtil.WaitUnscaledTime(0.1f));
                SpawnLine("Quit", QUIT_ID);
            }
        }
        else
        {
            SpawnLine("Continue", CONTINUE_ID);
            yield return StartCoroutine(MyUtil.WaitUnscaledTime(0.1f));
            // Controls appears only once the Twist power-up is unlocked, and Main Menu only once a
            // stage or hard mode is unlocked.
            if (hexControl.IsPowerUpUnlocked(HexControl.PowerUpType.Twist))
            {
                SpawnLine("Controls", CONTROLS_ID);
                yield return StartCoroutine(MyUtil.WaitUnscaledTime(0.1f));
            }
            SpawnLine("Restart System", RESTART_ID);
            yield return StartCoroutine(MyUtil.WaitUnscaledTime(0.1f));
            if(AppState.instance.unlockedStage > 0 || AppState.instance.hardModeUnlocked)
            {
                SpawnLine("Main Menu", MAIN_MENU_ID);
                yield return StartCoroutine(MyUtil.WaitUnscaledTime(0.1f));
            }
            SpawnLine("Quit", QUIT_ID);
        }
        
    }

    /// <summary>
    /// Replaces the menu with an erase confirmation. The question line uses id -1, so it is not
    /// clickable. YES leads to EraseData and NO rebuilds the main menu.
    /// </summary>
    IEnumerator ConfirmEraseData()
    {
        currentLine = 0;
        position = new Vector3(0, 0, 0);

        yield return null;
        
        if(swapmode)
		{
			if(AppState.instance.hardModeActive)
			{
				SpawnLine("Are you sure you want to start again in easy mode?", -1);
			}
			else
			{
				SpawnLine("Are you sure you want to start again in hard mode?", -1);
			}
		}
		else
		{
			SpawnLine("Erase all progress and start again?", -1);
		}
        
        position += step / 2;
        yield return StartCoroutine(MyUtil.WaitUnscaledTime(0.3f));
        Debug.Log("Spawning erase options");

        SpawnLine("YES", ERASE_YES_ID);
        yield return StartCoroutine(MyUtil.WaitUnscaledTime(0.1f));

        SpawnLine("NO", ERASE_NO_ID);
        yield return StartCoroutine(MyUtil.WaitUnscaledTime(0.1f));

    }

    /// <summary>
    /// Same layout as ConfirmEraseData, with QUIT_YES_ID and QUIT_NO_ID as the answers.
    /// </summary>
    IEnumerator ConfirmQuit()
    {
        currentLine = 0;
        position = new Vector3(0, 0, 0);

        yield return null;

        SpawnLine("REALLY QUIT?", -1);

        position += step / 2;
        yield return StartCoroutine(MyUtil.WaitUnscaledTime(0.3f));

        SpawnLine("YES", QUIT_YES_ID);
        yield return StartCoroutine(MyUtil.WaitUnscaledTime(0.1f));

        SpawnLine("NO", QUIT_NO_ID);
        yield return StartCoroutine(MyUtil.WaitUnscaledTime(0.1f));

    }

    /// <summary>
    /// Instantiates one text line at the current cursor and records it in textObjects so
    /// ClearAndAct can remove it. It then advances the cursor by step. Even-numbered lines keep
    /// reverse false and odd ones get true, so the animation direction alternates. Only lines with
    /// a non-negative id get a collider on the gazeable layer and a PointerClick trigger. That
    /// trigger calls ClickCallBack with the id captured by the lambda.
    /// </summary>
    FloatingText SpawnLine (string line, int _id = -1)
    {
        GameObject lineObject = (GameObject)GameObject.Instantiate(textLinePrefab);
        FloatingText floatingText = lineObject.GetComponent<FloatingText>();
        floatingText.textPool = 1;
        textObjects.Add(floatingText);
        floatingText.unPausable = true;
        floatingText.message = line;
        floatingText.transform.parent = transform;
        floatingText.transform.localPosition = position;
        floatingText.transform.localRotation = Quaternion.identity;
        floatingText.reverse = true;
        position += step;
        floatingText.reverse = currentLine % 2 == 1;
        currentLine++;
        
        if (_id >= 0)
        {
            lineObject.AddComponent<BoxCollider>();
            lineObject.layer = hexControl.layerGazeable;
            EventTrigger trigger = lineObject.AddComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerClick;
            int id = _id;
            entry.callback.AddListener((eventData) => { ClickCallBack(id); });
            trigger.triggers.Add(entry);
        }

        return floatingText;
    }

    /// <summary>
    /// Ignores a click within 0.3 s of the last accepted one, measured in unscaled time so the
    /// check holds whatever Time.timeScale is. It also ignores clicks while a clear is in progress.
    /// </summary>
    public void ClickCallBack(int id)
    {
        if (Time.unscaledTime - lastClickTime > 0.3f)
        {
            if (clearingMenu == false)
            {
                lastClickTime = Time.unscaledTime;
                Debug.Log("Menu click " + id);
                StartCoroutine(ClearAndAct(id));
            }
        }
    }

    /// <summary>
    /// Clears the menu and then continues the game.
    /// </summary>
    public void ExitMenu()
    {
        StartCoroutine(ClearAndAct(CONTINUE_ID));
    }

    /// <summary>
    /// Handles two ids without clearing the menu. The title only bumps clickedOnTitle. Quit hands
    /// off to the OVRPlatformMenu2 quit confirmation and leaves the menu lines in place. Every
    /// other id calls Finish on all lines, waits 0.3 s so they can animate out, destroys them and
    /// empties the list. Only after that does it run the action, so a follow-up menu starts with an
    /// empty textObjects list.
    /// </summary>
    IEnumerator ClearAndAct(int id)
    {
        if(id == MENU_TITLE)
        {
            clickedOnTitle ++;
            yield return null;
        }
        else if (id == QUIT_ID)
        {

            OVRPlatformMenu2 menu = GameObject.FindObjectOfType<OVRPlatformMenu2>();
            menu.ShowConfirmQuitMenu();
        }
        else
        {
            clearingMenu = true;

            foreach (FloatingText floatingText in textObjects)
            {
                floatingText.Finish();
            }

            yield return StartCoroutine(MyUtil.WaitUnscaledTime(0.3f));
            foreach (FloatingText floatingText in textObjects)
            {
                Destroy(floatingText.gameObject);
            }
            textObjects.Clear();

            clearingMenu = false;

            if (id == CONTINUE_ID)
            {
                hexControl.MenuItem_Continue();
            }
            else if(id == CONTROLS_ID)
            {
                hexControl.MenuItem_ShowControls();
            }
            else if (id == RESTART_ID)
            {
                hexControl.MenuItem_Reload();
            }
            else if (id == MAIN_MENU_ID)
            {
                hexControl.MenuItem_MainMenu();
            }
            else if (id == RESET_ID)
            {
                Debug.Log("Starting ConfirmEraseData");
                StartCoroutine(ConfirmEraseData());
            }
            else if (id == ERASE_YES_ID)
            {
                hexControl.MenuItem_EraseData(swapmode);
            }
            else if(id == ERASE_NO_ID)
            {
                StartCoroutine(SpawnMenuLines());
            }
            else if(id == QUIT_YES_ID)
            {
                hexControl.MenuItem_Quit();
            }
            else if (id == QUIT_NO_ID)
            {
                StartCoroutine(SpawnMenuLines());
            }
            
        }
    }
    
}
