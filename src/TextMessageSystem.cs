/*
 * Drives on-screen text for a hex-grid game: it spawns floating text lines under an anchor
 * transform, stacks them by a fixed step, clears them, and sequences them with timed waits, tap
 * waits and grid events. The public sequences are coroutines, so callers must run them with
 * StartCoroutine. Most scripted messages follow one path: ToFirstLine resets the stacking
 * position, L spawns each line through SpawnLine, WaitForTap blocks until OnTap latches a tap, and
 * ClearAllAndWait dismisses everything. The tutorial also spawns scripted floaters on the shared
 * HexControl, gates where pieces may be placed, and watches selection through WaitForSelection.
 * Panel-based messages write to a PlanetPanelControl instead of spawning lines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class TextMessageSystem : MonoBehaviour {

	/// <summary>
	/// Cached from HexControl.instance in Start; methods that use this field assume Start has
	/// already run.
	/// </summary>
	HexControl hexControl;
	public GameObject textLinePrefab; 
	/// <summary>
	/// Found in Start as the child named "Anchor"; every spawned line is parented to it and
	/// positioned in its local space.
	/// </summary>
	private Transform anchor;  // on the hex-camera or control panel
	/// <summary>
	/// Counts lines spawned through L, and its parity alternates each line's reverse flag. Only
	/// Start resets it, so the alternation carries on across clears.
	/// </summary>
	private int currentLine;
	/// <summary>
	/// Local offset under the anchor where the next line will appear; SpawnLine advances it by step
	/// and ToFirstLine sets it back to zero.
	/// </summary>
	private Vector3 position;
	public Vector3 step; // difference between one line of text and the next

	public GameObject highlight1;
	public GameObject highlight2;
	public AudioClip clip_lineClear;
	/// <summary>
	/// Set by WaitForSelection when the selectable floater stops flying before the player takes it;
	/// TakePieceAndPlace reads it to decide whether to retry.
	/// </summary>
	bool floaterLanded = false;
	/// <summary>
	/// Latched true by OnTap and cleared at the start of each WaitForTap, so a tap made before the
	/// wait began is not counted.
	/// </summary>
	bool haveTap = false;

	/// <summary>
	/// Overwritten by every WaitForTap call and read by OnTap, so the last wait's setting stays in
	/// force between waits.
	/// </summary>
	private bool ignorePausedTaps = true;

	/// <summary>
	/// Default pause after each line when L is called with delay -1.
	/// </summary>
	public float interLineDelay;
	public float flashDelay = 0.12f;
	public float buildDelay = 0.4f;
	public float pitchStep = 0.4f;

	/// <summary>
	/// Threshold for FreePlacementHelp: TakePieceAndPlace runs that helper only when this is above
	/// zero. The tutorial sets it to 3 for one placement and to -1 afterwards.
	/// </summary>
	int maxPlaceFails = 0;
	/// <summary>
	/// Counts failed placements reported through RegisterPlaceFail; FreePlacementHelp resets it to
	/// zero when it starts.
	/// </summary>
	int placeFails = 0;
	bool failedToPlace = false;
	/// <summary>
	/// Position of the most recent failed placement, which FreePlacementHelp compares against a
	/// single grid cell.
	/// </summary>
	Vector2 failPos;
	

	// Use this for initialization
	void Start () {
		// Caches the controller, starts line parity and stacking at zero, and finds the anchor.
		// SpawnLine needs the anchor, so no line can be shown before this runs.
		hexControl = HexControl.instance;
		currentLine = 0;
		position = Vector3.zero;
		anchor = transform.Find ("Anchor");
	}

	public IEnumerator L (string line, float delay = -1f, bool inFrontOfFade = false, bool tapmessage = false, bool recentre = true)
	{
		if (recentre) { HexControl.instance.CentreMessageSystem (true); }
		FloatingText ft = SpawnLine (line, inFrontOfFade, tapmessage);
		// Overrides the true that SpawnLine sets.
		ft.reverse = currentLine % 2 == 1;
		currentLine++;
		if (delay == -1f)
		{delay = interLineDelay;}
		yield return new WaitForSeconds (delay);
	}

	/// <summary>
	/// Waits until HaveFloaterSelected equals selected. While waiting for a selection, it also ends
	/// early if the selectable floater is no longer flying, and records that case in floaterLanded.
	/// If the state already matches on entry, it returns at once with floaterLanded false.
	/// hexControl.selectableFloater must be non-null while selected is true.
	/// </summary>
	IEnumerator WaitForSelection (bool selected)
	{
		floaterLanded = false;
		while (selected != hexControl.HaveFloaterSelected()) {
			if (selected && !hexControl.selectableFloater.flying) { 
				floaterLanded = true;
				break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// returns when all floating lines are gone
	/// </summary>
	/// <returns></returns>
	IEnumerator WaitForMessages()
	{
		// Polls with a full scene search each frame and ends one frame after a search finds no
		// FloatingText left.
		bool remaining = true;
		while (remaining) {
			FloatingText[] fles = FindObjectsOfType<FloatingText>();
			remaining = fles.Length > 0;
			yield return null;
		}
	}

	void ToFirstLine()
	{
		// Only the stacking position is reset; currentLine keeps counting, so the reverse
		// alternation does not restart here.
		position = Vector3.zero;
	}

	/// <summary>
	/// Make all the floating text lines disappear.
	/// </summary>
	public bool ClearAll()
	{
		// Returns true when at least one line was told to finish, so the caller plays the clear
		// sound only when something actually disappears. The stack position returns to the anchor
		// origin either way, so the next message starts at the top.
		bool soundToPlay = false;
		FloatingText[] fles = FindObjectsOfType<FloatingText>();
		foreach (FloatingText fle in fles)
		{
			fle.Finish();
			soundToPlay = true;
		}
		ToFirstLine();
		return soundToPlay;
	}

	/// <summary>
	/// Clears all & waits for 0.7f
	/// </summary>
	/// <returns>The all and wait.</returns>
	public IEnumerator ClearAllAndWait()
	{
		// The sound plays only if lines existed, but the 0.7 second pause always happens, so
		// back-to-back clears still cost that time.
		if (ClearAll())
		{
			hexControl.PlaySoundEffect(clip_lineClear, anchor.transform.position, hexControl.textAwayEffectGroup);
		}	
		yield return new WaitForSeconds(0.7f); // clearAllDelay
	}

	/// <summary>
	/// Test pattern that spawns 18 floaters, one per frame. For each second coordinate from 0 to 5
	/// it uses first coordinates 0, 5 and 10, and pulls each floater to distance 3.
	/// </summary>
	public IEnumerator MakeLines ()
	{
		for (int i = 0; i < 6; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				HexFloater hf = hexControl.SpawnFloaterScripted(j*5, i, 1);
				hf.distance = 3f; // closer to the player so you can see the timing
				yield return null;
			}
		}
	}

	public IEnumerator FillAllWithSingles ()
	{
		// Fixes Unity's global random seed, so any random choices made during these spawns repeat
		// from run to run.
		UnityEngine.Random.seed = 42;
		// Spawns 180 floaters, one per frame, at first coordinates 0 to 29 and second coordinates
		// 0 to 5; the outer loop runs over the first coordinate.
		for (int i = 0; i < 30; i++)
		{
			for (int j = 0; j < 6; j++)
			{
				if (i == 1 && j == 5) { Debug.Log (string.Empty); }
				hexControl.SpawnFloaterScripted(i, j, 1);
				yield return null;
			}
		}
	}

	public IEnumerator FillAllWithSinglesFromBottom ()
	{
		// Uses the same seed and the same 180 positions as FillAllWithSingles, but the outer loop
		// runs over the second coordinate, so all 30 first coordinates are filled before moving
		// on.
		UnityEngine.Random.seed = 42;
		for (int j = 0; j < 6; j++)
		{
			for (int i = 0; i < 30; i++)
			{
				if (i == 1 && j == 5) { Debug.Log (string.Empty); }
				hexControl.SpawnFloaterScripted(i, j, 1);
				yield return null;
			}
		}
	}

	public IEnumerator TestCoroutine ()
	{
		// Runs MakeLines to completion before this coroutine ends.
		yield return StartCoroutine (MakeLines());
	}

	/// <summary>
	/// Records a tap for WaitForTap. While ignorePausedTaps is true, a tap made during pause is
	/// dropped; otherwise any tap counts. The flag stays set until the next WaitForTap clears it.
	/// </summary>
	public void OnTap(bool gameIsPaused)
	{
		if (ignorePausedTaps)
		{
			if (!gameIsPaused) { haveTap = true; }
		}
		else
		{
			haveTap = true;
		}
	}

	/// <param name="p_ignorePausedTaps">Allow taps to be ignored when game is paused? - this doesn't go well with remind = true</param>
	/// <param name="remind">If set to <c>true</c> remind.</param>
	/// <param name="remindTime">Remind Time.</param>
	public IEnumerator WaitForTap (bool p_ignorePausedTaps = true, bool remind = true, PlanetPanelControl pc = null, bool inFrontOfFade = false, float remindTime = 3f)
	{
		// Waits for a tap that arrives after this call. If remind is set, a reminder appears
		// exactly once after remindTime seconds. It goes on the panel when pc is given, otherwise
		// it is a floating tap-message line with no delay. With the default 3 seconds, it appears
		// on the first frame after 3 seconds have passed. p_ignorePausedTaps is stored in a field,
		// so it outlives this call.
		ignorePausedTaps = p_ignorePausedTaps;
		haveTap = false;
		float startTime = Time.time;
		bool shownReminder = false;
		while (!haveTap)
		{
			// Yielding before checking means at least one frame always passes before this returns.
			yield return null;
			if (Time.time - startTime > remindTime && !shownReminder && remind) // can't subscribe to the delegate here, but won't ignore Taps anyway
			{
				// The panel variant returns immediately. The floating variant is awaited, which
				// with delay 0 costs only about a frame before polling resumes.
				if (pc != null) MapTapToContinue(pc);
				else yield return StartCoroutine (L (HexControl.instance.malibuActive ? "- TRIGGER TO CONTINUE -" : "- TAP TO CONTINUE -", 0f, inFrontOfFade, true));
				shownReminder = true;
			}
		}
	}

	public IEnumerator TutorialRoutine()
	{
		// Turns the grid off, clears the selectable floater, hides the cursor and limits pointer
		// depth to 4. The depth limit goes back to -1 at the very end.
		hexControl.EnableHexGrid (false);
		hexControl.selectableFloater = null;
		hexControl.SetCursorHidden (true);
		hexControl.gazePointer.pointerDepthLimit = 4f;
		yield return null;

		yield return StartCoroutine (L ("You're just in time - the Hexoids are coming"));
		HexFloater[] firstHexes = new HexFloater[3];

		// join plot up with the end of the story, which is where the player last left off
		// i.e. spawn the floaters that will be used in the tutorial - coming in from space (no momentary dialog hiatus)

		float initialHexSpeed = 0.6f;
		// Three scripted floaters drift in at speedMod 0.6 so they are still approaching while the
		// intro lines play; after the first tap they are sped up to 4.
		firstHexes [0] = hexControl.SpawnFloaterScripted (29, 5, 3, new[] { 0, 1, 2 }, 3);
		firstHexes [0].speedMod = initialHexSpeed;
		firstHexes [1] = hexControl.SpawnFloaterScripted (29, 1, 3, new[] { 0, 2, 3 }, 3);
		firstHexes [1].speedMod = initialHexSpeed;
		firstHexes [2] = hexControl.SpawnFloaterScripted (28, 0, 3, new[] { 0, 3, 1 }, 0);
		firstHexes [2].speedMod = initialHexSpeed;

		yield return StartCoroutine (L ("I'll make your training quick"));

		yield return StartCoroutine (ClearAllAndWait ());
		if (hexControl.malibuActive) { yield return StartCoroutine (L ("Pull trigger to activate shield grid...", 0f)); }
		else { yield return StartCoroutine (L ("Tap to activate shield grid...", 0f)); }
		// Paused taps are ignored, and only the on-screen instruction asks for this tap.
		yield return StartCoroutine (WaitForTap(true, false)); // remind set to false
		foreach (HexFloater hf in firstHexes)
		{
			hf.speedMod = 4f;
		}

		hexControl.EnableHexGrid (true);

		yield return new WaitForSeconds (1f);

		hexControl.PlaySoundEffect(hexControl.clip_gridOn, 1f, 1f);

		yield return new WaitForSeconds (2f);

		yield return StartCoroutine (ClearAllAndWait ());

		yield return StartCoroutine (L ("The grid will stop the Hexoids"));
		yield return StartCoroutine (L ("Don\'t let them overwhelm it", 0f));

		yield return StartCoroutine (WaitForTap());

		yield return StartCoroutine (ClearAllAndWait ());

		// Blocks, polling each frame, until the grid reports cell (27,1) occupied before chains
		// are explained. (27,1) is also the existing cell that GreenLineSeq flashes together with
		// its ghost chain.
		while (!hexControl.GetCell (27, 1).occupied)
		{
			yield return null;
		}

		yield return StartCoroutine (L ("Connecting a chain of one color"));
		yield return StartCoroutine (L ("from top to bottom will clear the grid"));
		yield return new WaitForSeconds (1f);
		yield return StartCoroutine (ClearAllAndWait ());
		// Each demo below adds ghost cells and flashes them with cells already on the grid, and a
		// clear separates the demos.
		yield return StartCoroutine (L ("Like this...", 0.7f));

		yield return StartCoroutine (GreenLineSeq ());

		yield return StartCoroutine (ClearAllAndWait ());
		yield return StartCoroutine (L ("Or like this...", 0.5f));

		yield return StartCoroutine (RedLineSeq ());

		yield return StartCoroutine (ClearAllAndWait ());
		yield return StartCoroutine (L ("Or even like this...", 0f));

		yield return StartCoroutine (PinkLineSeq ());

		yield return StartCoroutine (ClearAllAndWait ());
		yield return new WaitForSeconds (1f);

		// First placement: target (29,2) from source (2,3), unflipped, with the target highlighted
		// and a crosshair on the source piece.
		yield return StartCoroutine (TakePieceAndPlace (new Vector2 (29, 2), new Vector2 (2, 3), new[]{ 0, 2, 1 }, false, true, "Use the approaching Hexoid", hexControl.malibuActive ? "Pull and hold trigger to move it" : "Look at it and tap your touchpad", "Use this Hexoid to help make a red chain", "Place it in the highlighted space", true, false, false, true));
		yield return StartCoroutine (TakePieceAndPlace (new Vector2 (28, 4), new Vector2 (27, 3), new[]{ 0, 3, 2 }, true, false, "Good", "Now grab the hexoid approaching on the left", "A chain can take any path from top to bottom", "Drop this in the highlighted space"));

		// Only this third placement, which has no highlight, gets FreePlacementHelp. The player
		// may drop the piece anywhere, and hints appear after 3 reported failures or after a
		// failure at (29,3). The -1 afterwards turns the helper off again.
		maxPlaceFails = 3;
		yield return StartCoroutine (TakePieceAndPlace (new Vector2 (0, 2), new Vector2 (2, 4), new[]{ 3, 0, 1 }, true, false, "You might not always find the perfect piece", "Use this approaching Hexoid", "Use it to continue the red chain", string.Empty, false));
		maxPlaceFails = -1;

		// The last placement starts the music and allows placing as soon as the piece is taken, so
		// the player can finish the chain without waiting for instructions.
		yield return StartCoroutine (TakePieceAndPlace (new Vector2 (28, 3), new Vector2 (26, 2), new[]{ 0, 1, 2 }, false, false, "The chain is nearly complete", "Finish it!", string.Empty, string.Empty, false, true, true, false, true));
		// Restores the pointer depth limit from the start of the tutorial before handing control
		// back.
		hexControl.gazePointer.pointerDepthLimit = -1f;
		hexControl.EndTutorial ();
	}


	/// <param name="allowEarlyTake">Bypass the request to take a piece by approaching the source hexoid?</param>
	IEnumerator TakePieceAndPlace (Vector2 targetPos, Vector2 sourcePos, int[] colors, bool flip, bool allowEarlyTake, 
		string m1a, string m1b, string m2a, string m2b, bool highlightSpace = true, bool startMusic = false, bool fadeLines = false, bool showCrosshair = false, bool allowEarlyPlacement = false)
	{
		// Spawns a scripted piece at sourcePos, waits until the player takes it, then opens
		// targetPos for placement and waits for the drop. flip gives rotation 1 and moves the
		// highlight one column left, also adding one to y when the target column is even. So
		// target (28,4) highlights (27,5), while an odd column such as 29 only loses one in x. The
		// four message strings must be non-null, and string.Empty skips a line. Placement
		// permission is revoked at the end.
		int rot = flip ? 1 : 0;
		Vector3 highlight = targetPos;
		if (flip) { 
			if (highlight.x % 2 == 0) { highlight.y++; }
			highlight.x--;
		} 
		float startDistanceMod = 0.4f;
		HexFloater hf = hexControl.SpawnFloaterScripted((int)sourcePos.x, (int)sourcePos.y, 3, colors, rot, startDistanceMod);
		GameObject ch = null;
		if (showCrosshair) { ch = hf.AddCrosshair(); }
		// Gives the piece 0.8 seconds to approach before the cursor shows and the piece becomes
		// selectable.
		yield return new WaitForSeconds (0.8f);
		hexControl.SetCursorHidden (false);
		hexControl.selectableFloater = hf;
		if (m1a.Length > 0) { yield return StartCoroutine (L (m1a)); }
		if (startMusic) { hexControl.musicSource.Play ();}
		// The second prompt is skipped if the player already grabbed the piece during the first
		// line.
		if (m1b.Length > 0 && !hexControl.HaveFloaterSelected()) { yield return StartCoroutine (L (m1b, 0f)); }
		yield return StartCoroutine (WaitForSelection (true));
		if (ch) { Destroy (ch); }
		// floaterLanded means the piece stopped flying before it was taken. This loop blasts it
		// away, respawns the same piece at the source and asks again until a real selection
		// happens.
		while (floaterLanded) // first check after floater selected - dupe in while loop
		{// message will disappear - so reappear
			yield return StartCoroutine (ClearAllAndWait ());
			yield return StartCoroutine (L ("Oh Dear"));
			yield return StartCoroutine (L ("Please do as I say"));
			yield return new WaitForSeconds (1f);
			yield return StartCoroutine (ClearAllAndWait ());
			hexControl.BlastTutorialControlled (); // select hexoid is true, so grid doesn't lower
			hexControl.selectableFloater = hf = hexControl.SpawnFloaterScripted((int)sourcePos.x, (int)sourcePos.y, 3, colors, rot, startDistanceMod);
			if (showCrosshair) { ch = hf.AddCrosshair(); }
			if (hexControl.malibuActive)
			{
				yield return StartCoroutine (L ("Point at the Hexoid then pull and hold the index finger trigger"));  
				yield return StartCoroutine (L ("to move the piece"));	
			}
			else
			{
				yield return StartCoroutine (L ("Look at this Hexoid and tap your touchpad"));
			}
			yield return StartCoroutine (WaitForSelection (true));
			Destroy (ch);
		}

		// With allowEarlyPlacement, the target opens before the instructions below play; otherwise
		// it opens after them, at the later check.
		if (allowEarlyPlacement)
		{
			hexControl.allowedPlacePosition = targetPos;
			hexControl.allowedToPlace = true;
		}

		yield return StartCoroutine (ClearAllAndWait ());
		if (m2a.Length > 0) { yield return StartCoroutine (L (m2a, 0f)); }
		GameObject hi = null;
		if (highlightSpace)
		{
			// the highlight might be placed the wrong way around for the hex orientation
			hi = hexControl.PlaceHighLight (highlight, rot % 2 == 0);
		}
		if (!allowEarlyPlacement)
		{
			hexControl.allowedPlacePosition = targetPos;
			hexControl.allowedToPlace = true;
		}
		yield return new WaitForSeconds (interLineDelay);
		// With a positive maxPlaceFails, the second instruction always shows and FreePlacementHelp
		// waits for the drop. Otherwise the instruction shows only if the piece is still held, and
		// the wait is just for deselection.
		if (maxPlaceFails > 0) 
		{
			if (m2b.Length > 0) { yield return StartCoroutine(L (m2b)); }
			yield return StartCoroutine (FreePlacementHelp ());
		}
		else
		{
			if (m2b.Length > 0 && hexControl.HaveFloaterSelected()) { yield return StartCoroutine (L (m2b)); }
			yield return StartCoroutine (WaitForSelection (false));
		}
		// The highlight and lines are removed before placement is locked, so each call leaves
		// allowedToPlace false.
		if (hi) { Destroy (hi); }
		yield return StartCoroutine (ClearAllAndWait ());
		hexControl.allowedToPlace = false;
	}

	public IEnumerator CellAppearSeq (Vector2[] cells, Vector2[] alreadyCells, int color)
	{
		// Adds each ghost cell with a tone one semitone above the last, so after three cells the
		// pitch is about 1.189. It then flashes the ghosts and alreadyCells together six times.
		// Each flash lasts two flashDelay periods, 0.24 seconds with the default, and plays a tone
		// at the final pitch. The ghosts are removed 0.4 seconds after the last flash.
		float pitch = 1f;
		for (int i = 0; i < cells.Length; i++)
		{
			Vector3 pos = hexControl.AddGhostCell (cells[i], color);
			hexControl.PlaySoundEffect (hexControl.clip_tutorial_piece, pos, null, 1f, pitch);
			pitch *= 1.05946f;  // 12th root of 2
			yield return new WaitForSeconds (buildDelay);
		}	

		for (int j = 0; j < 6; j++)
		{
			yield return new WaitForSeconds (flashDelay);
			hexControl.SetGhostCellVisible (false);
			hexControl.SetCellsVisible (alreadyCells, false);
			
			yield return new WaitForSeconds (flashDelay);
			hexControl.PlaySoundEffect (hexControl.clip_tutorial_piece, 1f, pitch);
			hexControl.SetGhostCellVisible (true);
			hexControl.SetCellsVisible (alreadyCells, true);
		}
		yield return new WaitForSeconds (0.4f);
		hexControl.RemoveGhostCells ();
	}

	public void RegisterPlaceFail(Vector2 _failPos)
	{
		// Called once per failed drop; stores where it happened and counts it for
		// FreePlacementHelp.
		failPos = _failPos;
		Debug.Log ("RegisterPlaceFail " + failPos);
		placeFails++;
	}

	public IEnumerator FreePlacementHelp ()
	{
		// Resetting here means only failures during this placement count. The loop runs while a
		// floater is held and shows each of its two hints at most once per call.
		placeFails = 0;
		failedToPlace = false;
		bool usedGeneralmessage = false;
		bool usedAlmostmessage = false;
		Vector2 almost = new Vector2 (29, 3);
		while (hexControl.HaveFloaterSelected ()) // will exit early when floater is placed
		{
			// The location check comes first, so a failure at (29,3) gets the specific hint even
			// when the count has already reached the threshold; the general hint then waits for a
			// later frame.
			if (placeFails > 0 && failPos == almost && !usedAlmostmessage)
			{
				yield return StartCoroutine (ClearAllAndWait ());
				yield return StartCoroutine (L ("Make sure you don't block yourself"));
				yield return StartCoroutine (L ("The chain of red needs to connect the top and the bottom"));
				usedAlmostmessage = true;
			}
			else if (placeFails >= maxPlaceFails && !usedGeneralmessage)
			{
				yield return StartCoroutine (ClearAllAndWait ());
				yield return StartCoroutine (L ("Try to add to the red chain"));
				yield return StartCoroutine (L ("It needs to connect the top and bottom of the grid"));
				usedGeneralmessage = true;
			}
			yield return null;
		}
	}

	public IEnumerator PinkLineSeq ()
	{
		// Ten ghost cells in color 3 are flashed together with the existing cell (0,0).
		Vector2[] cells = new Vector2[] { new Vector2(1,1), new Vector2(2,1), new Vector2(2,2), new Vector2(1, 3), new Vector2 (0, 3), 
			new Vector2 (29, 3), new Vector2 (28, 2), new Vector2 (27, 3), new Vector2 (27, 4), new Vector2(27, 5) };
		Vector2[] alreadyCells = new Vector2[] { new Vector2 (0, 0) };

		yield return StartCoroutine (CellAppearSeq (cells, alreadyCells, 3));
	}

	public IEnumerator RedLineSeq ()
	{
		// Three ghost cells in color 0 fill (29,2) to (29,4), the gap between existing cells
		// (29,1) and (29,5), and (28,0) is flashed with them.
		Vector2[] cells = new Vector2[] { new Vector2(29,4), new Vector2 (29,3), new Vector2(29, 2) };
		Vector2[] alreadyCells = new Vector2[] { new Vector2 (28, 0), new Vector2 (29, 1), new Vector2 (29, 5) };

		yield return StartCoroutine (CellAppearSeq (cells, alreadyCells, 0));
	}

	public IEnumerator GreenLineSeq ()
	{
		// Five ghost cells in color 1 are flashed with the existing cell (27,1).
		Vector2[] cells = new Vector2[] { new Vector2(26,0), new Vector2(27,2), new Vector2 (27,3), new Vector2(27,4), new Vector2(27, 5) };
		Vector2[] alreadyCells = new Vector2[] {new Vector2 (27,1) };

		yield return StartCoroutine (CellAppearSeq (cells, alreadyCells, 1));
	}


	public IEnumerator OnYourOwn()
	{
		// Resets stacking, shows two lines, waits for a tap with a reminder, then clears.
		ToFirstLine();
		yield return StartCoroutine (L ("There's no time for more training"));

		yield return StartCoroutine (L ("The Hexoids are coming"));

		yield return StartCoroutine (WaitForTap ());
		yield return StartCoroutine (ClearAllAndWait ());
	}

	public IEnumerator EnergyCellsCoroutine()
	{
		ToFirstLine();
		yield return StartCoroutine (L ("We can salvage charge from these energy vessels"));

		yield return StartCoroutine (L ("Future upgrades will rely on charge", 0f));

		yield return StartCoroutine (WaitForTap ());
		yield return StartCoroutine (ClearAllAndWait ());
	}

	public IEnumerator EnergyCellsCoroutine2()
	{
		ToFirstLine();
		yield return StartCoroutine (L ("Some Hex colors are more likely to have charge"));

		yield return StartCoroutine (WaitForTap ());
		yield return StartCoroutine (ClearAllAndWait ());
	}

	public IEnumerator GameCompleteCoroutine()
	{
		// Recentres with false first, but each L call still recentres with true, because its
		// recentre argument defaults to true.
		hexControl.CentreMessageSystem (false);
		ToFirstLine();
		yield return StartCoroutine (L ("The Hexoids are defeated"));

		yield return StartCoroutine (L ("You have saved Earth and the Human race"));

		yield return new WaitForSeconds (1f);
		yield return StartCoroutine (ClearAllAndWait ());
	}

	public IEnumerator FinalMessage(bool unlockingHardMode)
	{
		// Shows the hard-mode line only when unlockingHardMode is set. There is no tap wait, so
		// the lines clear on a fixed timing.
		hexControl.ActuallyCentreMessageSystem (false);
		ToFirstLine();
		yield return StartCoroutine (L ("Nice Work"));
		yield return new WaitForSeconds (0.3f);
		if (unlockingHardMode)
		{
			yield return StartCoroutine (L ("Hard Mode Unlocked"));
			yield return new WaitForSeconds (0.3f);
		}
		yield return StartCoroutine (ClearAllAndWait ());
	}


	public IEnumerator TwoLines ()
	{
		ToFirstLine ();
		yield return StartCoroutine (L ("You\'ve done well so far"));

		yield return StartCoroutine (L ("But the Hexoids are getting tougher"));

		yield return StartCoroutine (L ("It now takes two lines to clear the grid"));

		yield return StartCoroutine (WaitForTap ());
		yield return StartCoroutine (ClearAllAndWait ());
	}

	public IEnumerator ThreeLines ()
	{
		ToFirstLine ();
		yield return StartCoroutine (L ("In this final system it will take"));

		yield return StartCoroutine (L ("three lines to clear the grid"));

		yield return StartCoroutine (WaitForTap ());
		yield return StartCoroutine (ClearAllAndWait ());
	}

	public IEnumerator ProgSavedWeWillDefeat ()
	{
		// No ToFirstLine here, so these lines stack below wherever the last message left the
		// position.
		yield return StartCoroutine (L ("Your progress has been saved", 0.9f));
		yield return StartCoroutine (L ("We will defeat the Hexoids", 0f));

		yield return StartCoroutine (WaitForTap());
		yield return StartCoroutine (ClearAllAndWait ()); 
	}

	public IEnumerator ShowControlAnimation (bool skippable)
	{
		ControlsAnimationBase ca = hexControl.SummonControlDiagram ();
		// showRotation is on only while the Freeze power-up is still locked. The loop polls every
		// frame until the diagram object is destroyed, since a destroyed Unity object evaluates as
		// false.
		ca.showRotation = !hexControl.IsPowerUpUnlocked (HexControl.PowerUpType.Freeze);
		ca.onceOnly = true;
		ca.dismissable = skippable;
		GameObject go = ca.gameObject;
		while (go.gameObject)
		{
			yield return null;
		}
	}

	public IEnumerator PowerUpMessage (bool reminder, string longName, string shortName, string method, string method2 = "", bool progSavedMsg = true)
	{
		// On a first unlock, it announces the ability and waits for a tap. It then shows the
		// diagram, which cannot be dismissed, followed by the method lines and a charge warning
		// that clear after 1 second. On a reminder, it waits 1 second, recentres and shows one
		// line. The diagram can then be dismissed, and the method lines wait for a tap. method2 is
		// shown only when non-empty.
		if (!reminder)
		{	
			ToFirstLine ();
			yield return StartCoroutine (L ("New Ability Unlocked!"));
			yield return StartCoroutine (L ("\"" + longName + "\"", 0f));
		}
		else
		{
			yield return new WaitForSeconds(1f);
			hexControl.CentreMessageSystem(true); // not sure why we need to do this again here
			ToFirstLine ();
			yield return StartCoroutine (L("Don't forget your " + shortName + " ability", 0f));
		}

		yield return StartCoroutine (WaitForTap ());
		yield return StartCoroutine (ClearAllAndWait ());
		yield return StartCoroutine (ShowControlAnimation (reminder));
		if (reminder)
		{
			yield return StartCoroutine (L (method, 0.5f));
			if (method2.Length > 0)
			{	
				yield return StartCoroutine (L (method2, 0.5f));
			}
			yield return StartCoroutine (WaitForTap ());
			yield return StartCoroutine (ClearAllAndWait ());
		}
		else
		{
			yield return StartCoroutine (L (method));
			if (method2.Length > 0)
			{	
				yield return StartCoroutine (L (method2));
			}
			yield return StartCoroutine (L ("Watch your charge levels!"));

			yield return new WaitForSeconds(1f);
			yield return StartCoroutine (ClearAllAndWait ());
		}
	}

	public IEnumerator TwistMessage (bool reminder)
	{
		// Only the wording depends on hexControl.malibuActive; PowerUpMessage runs the flow.
		if (hexControl.malibuActive) { yield return StartCoroutine (PowerUpMessage (reminder, "Hexoid Rotation", "Rotation", "Take control of a Hexoid", "then rotate with your wrist")); }
		else { yield return StartCoroutine (PowerUpMessage (reminder, "Hexoid Rotation", "Rotation", "Take control of a Hexoid", "then swipe up or down to rotate")); }
	}

	public IEnumerator FreezeMessage (bool reminder)
	{
		if (hexControl.malibuActive) { yield return StartCoroutine (PowerUpMessage (reminder, "Hexoid Freeze", "Freeze", "Swipe up on the touchpad", "to freeze the Hexoid approach")); }
		else { yield return StartCoroutine (PowerUpMessage (reminder, "Hexoid Freeze", "Freeze", "Swipe up to freeze the Hexoid approach")); }
	}

	public IEnumerator DrillMessage (bool reminder, bool showProgSaved)
	{
		// showProgSaved is passed through as progSavedMsg.
		yield return StartCoroutine (PowerUpMessage (reminder, "Hexoid Laser", "Laser", hexControl.malibuActive ? "Press touchpad to to remove a Hexoid from the grid" : "Swipe foward to remove a Hexoid from the grid", string.Empty, showProgSaved));
	}

	public IEnumerator DestructMessage (bool reminder)
	{
		if (hexControl.malibuActive) { yield return StartCoroutine (PowerUpMessage (reminder, "EMP Strike", "EMP", "Swipe down on the touchpad", "to fire a pulse at the grid")); }
		else { yield return StartCoroutine (PowerUpMessage (reminder, "EMP Strike", "EMP", "Swipe down to fire a pulse at the grid")); }
	}

	public IEnumerator InfinityUnlocked()
	{
        ToFirstLine();
		yield return StartCoroutine (L ("New Game Mode Unlocked!"));
		yield return StartCoroutine (L ("\"Infinite Play Mode\""));
		yield return StartCoroutine (L ("(Start from the main menu)"));
		

		yield return StartCoroutine (WaitForTap ());
		yield return StartCoroutine (ClearAllAndWait ());
	}

	// probably won't be called - give player a chance?
	public IEnumerator YoureStuck ()
	{	
		// After a 2 second pause, limits pointer depth to 4 and shows two lines. Both lines stay
		// up and the depth limit stays at 4 when this returns.
		yield return new WaitForSeconds (2f);
		hexControl.gazePointer.pointerDepthLimit = 4f;
		hexControl.CentreMessageSystem (true);
		ToFirstLine ();
		yield return StartCoroutine (L ("Oh Dear - Looks like things didn't go to plan", 0.5f));
		yield return StartCoroutine (L ("Hold the \"Restart System\" button when you're ready", 0.5f));
	}

	public IEnumerator InfiniteModeEnd ()
	{	
		yield return new WaitForSeconds (2f);
		hexControl.gazePointer.pointerDepthLimit = 4f;
		hexControl.CentreMessageSystem (true);
		ToFirstLine ();
		yield return StartCoroutine (L ("Game Over"));

		// Blasts the grid and hides the white-out quad after the Game Over line, then summons the
		// score screen once the clear is done.
		hexControl.BlastAll (false);
		hexControl.whiteOutQuad.SetActive(false);

		yield return StartCoroutine (ClearAllAndWait ());
		hexControl.SummonInfiniteScores ();
	}

	public IEnumerator UseAPowerUp ()
	{
		// Snapshots the bomb count, and the loop below waits for any change to it. It then clears
		// the lines without the clear sound and restores the pointer and the message system.
		int initialBombsUsed = hexControl.bombsUsedThisLevel;
		yield return new WaitForSeconds (2f);
		hexControl.CentreMessageSystem (true);
		hexControl.gazePointer.pointerDepthLimit = 4f;
		ToFirstLine ();
		yield return StartCoroutine (L ("You're lucky you've got some charge left"));
		yield return StartCoroutine (L ("Press and hold the blast button to destroy the Hexoids"));

		while (initialBombsUsed == hexControl.bombsUsedThisLevel)
		{
			yield return null;
		}
		ClearAll ();
		hexControl.gazePointer.pointerDepthLimit = -1f;
		hexControl.UnlockMessageSystem ();
	}

	public IEnumerator ConsiderBlast()
	{
		// Pauses the game and hides the cursor for the explanation. The first line of each pair is
		// started without waiting and the second 0.1 seconds later, so both appear almost
		// together. WaitForTap gets p_ignorePausedTaps false because the game stays paused during
		// the wait, and no tap could end it otherwise.
		hexControl.Pause ();
		hexControl.SetCursorHidden (true, true);
		hexControl.CentreMessageSystem (true);
		ToFirstLine ();
		StartCoroutine (L ("If you get overwhelmed you can use the blast button", -1f, true));
		yield return new WaitForSeconds (0.1f);
		yield return StartCoroutine (L ("on the control panel in front of you", -1f, true));

		yield return StartCoroutine (WaitForTap (false, true, null, true));
		yield return StartCoroutine (ClearAllAndWait ());

		StartCoroutine (L ("The blast button will clear all the pieces off the grid", -1f, true));
		yield return new WaitForSeconds (0.1f);
		yield return StartCoroutine (L ("only use it if you're really stuck", -1f, true));

		yield return StartCoroutine (WaitForTap (false, true, null, true));
		yield return StartCoroutine (ClearAllAndWait ());

		hexControl.Unpause ();
		hexControl.SetCursorHidden (false);
		hexControl.UnlockMessageSystem ();
	}

	public IEnumerator YouShouldTouchTopAndBottom ()
	{
		// Follows the same paused pattern as ConsiderBlast: taps count while paused, and the game
		// is unpaused and the message system unlocked only after the final clear.
		hexControl.Pause ();
		hexControl.SetCursorHidden (true, true);
		hexControl.CentreMessageSystem (true);
		ToFirstLine ();
		yield return StartCoroutine (L ("That's a pretty long line you've made there.", -1f, true));
		yield return StartCoroutine (L ("But remember that your line must connect", -1f, true));
		yield return StartCoroutine (L ("the top and bottom of the grid", -1f, true));

		yield return StartCoroutine (WaitForTap (false, true, null, true));
		yield return StartCoroutine (ClearAllAndWait ());

		hexControl.Unpause ();
		hexControl.SetCursorHidden (false);
		hexControl.UnlockMessageSystem ();
	}

	void MapTapToContinue (PlanetPanelControl pc)
	{
		// Appends the continue prompt to the panel instantly, after a rich-text size tag and a
		// line break, with wording chosen by malibuActive.
		if (hexControl.malibuActive)
		{ pc.AddTextInstant ("<size=-300>\n- TRIGGER TO CONTINUE -"); }
		else
		{ pc.AddTextInstant ("<size=-300>\n- TAP TO CONTINUE -"); }
	}

	public IEnumerator FirstMapShowing (PlanetPanelControl pc)
	{
		// Panel text is added through AddText_CR. SkippableWait then pauses 1.5 seconds before the
		// tap wait, whose reminder goes to the same panel.
		yield return StartCoroutine (pc.AddText_CR ("This is the system map.\n"));
		yield return StartCoroutine (pc.AddText_CR ("It shows your progress as you\neliminate the Hexoids.\n"));
		yield return StartCoroutine (MyUtil.SkippableWait (1.5f, true));
		yield return StartCoroutine(WaitForTap(false, true, pc));
		pc.ClearText ();
		yield return StartCoroutine (pc.AnimateCR (false));
	}

	public IEnumerator LastRegion  (PlanetPanelControl pc, bool showClear)
	{
		if (showClear) { yield return StartCoroutine (pc.AddText_CR ("Region Clear.\n", true)); }
		yield return StartCoroutine (pc.AddText_CR ("Now remove the last trace of the\nHexoids!\n", true));

		// Uses a 5 second reminder delay instead of the default 3.
		yield return StartCoroutine (WaitForTap(false, true, pc, false, 5f));
		pc.ClearText ();
		yield return StartCoroutine (pc.AnimateCR (false));
	}

	public IEnumerator SystemClear (PlanetPanelControl pc, int remainingStages)
	{
		yield return StartCoroutine (pc.AddText_CR ("You've rescued the system from\nthe Hexoids!\n", false));
		yield return new WaitForSeconds (1.5f);
		yield return StartCoroutine (pc.AddText_CR ("Bad news: The Hexoids have\nspread to another system.\n", false));
		yield return new WaitForSeconds (1.5f);
		yield return StartCoroutine(WaitForTap(false, true, pc));
		pc.ClearText ();
		// Only 2 or 3 remaining stages get the extra message; any other count skips it.
		if (remainingStages == 3 || remainingStages == 2) 
		{
			string numberText = string.Empty;
			if (remainingStages == 2) { numberText = "two"; }
			if (remainingStages == 3) { numberText = "three"; }
			yield return StartCoroutine (pc.AddText_CR ("There are " + numberText + " remaining systems\nthat we must defend", false));
			yield return new WaitForSeconds (1.5f);
			yield return StartCoroutine(WaitForTap(false, true, pc));
			pc.ClearText ();
		}
	}

	public IEnumerator FinalSystem (PlanetPanelControl pc)
	{
		yield return StartCoroutine (pc.AddText_CR ("You've rescued the system from\nthe Hexoids!\n", false));
		yield return new WaitForSeconds (1.5f);
		yield return StartCoroutine (pc.AddText_CR ("Bad news: The last remnants of the\nHexoid Empire have fortified\nthemselves around a nearby star.\n", false));
		yield return new WaitForSeconds (1.5f);
		yield return StartCoroutine(WaitForTap(false, true, pc));
		pc.ClearText ();
	}

	public IEnumerator FinalRegion (PlanetPanelControl pc)
	{
		// Shows two pages of panel text, each ending in a tap wait and a panel clear, then runs
		// the panel animation.
		yield return StartCoroutine (pc.AddText_CR ("This is it.\n"));
		yield return StartCoroutine (pc.AddText_CR ("The Hexoids are all but\neliminated.\n"));
		yield return new WaitForSeconds (1.5f);
		yield return StartCoroutine(WaitForTap(false, true, pc));
		pc.ClearText ();

		yield return StartCoroutine(pc.AddText_CR("The primitive people of this final\nplanet are oblivious to their\npresence.\n"));
		yield return StartCoroutine(pc.AddText_CR("You are the only one that can\nsave them.\n"));
		yield return new WaitForSeconds (0.8f);
		yield return StartCoroutine (pc.AddText_CR ("Do not fail.\n"));
		yield return new WaitForSeconds (1.5f);
		yield return StartCoroutine(WaitForTap(false, true, pc));
		pc.ClearText ();
		yield return StartCoroutine (pc.AnimateCR (false));
	}

	public IEnumerator SelectZone ()
	{
		yield return StartCoroutine (ClearAllAndWait ());
		ToFirstLine ();
		// The mode label appears only once hard mode is unlocked. Passing recentre false leaves
		// the message system where it is.
		if (AppState.instance.hardModeUnlocked)
		{
			if (AppState.instance.hardModeActive)
			{
				yield return StartCoroutine (L ("Select System - HARD MODE", -1f, false, false, false));
			}
			else
			{
				yield return StartCoroutine (L ("Select System - EASY MODE", -1f, false, false, false));
			}
		}
		else
		{
			yield return StartCoroutine (L ("Select System", -1f, false, false, false));
		}
	}

	public IEnumerator TryInfiniteMode ()
	{
		ToFirstLine ();
		// recentre false, with no tap and no clear, so the line stays until something else clears
		// it.
		yield return StartCoroutine (L ("Infinite Mode Unlocked!", -1f, false, false, false));
	}

	public IEnumerator SingleMessage (string text, bool hideCursor)
	{
		// With hideCursor, the cursor and pointer depth limit are changed for the duration and
		// restored before the clear. Shows the line and waits a fixed 2 seconds, then calls
		// ClearAll without the clear sound or its 0.7 second wait.
		if (hideCursor)
		{
			HexControl.instance.SetCursorHidden (true);
			hexControl.gazePointer.pointerDepthLimit = 4f;
		}
		hexControl.CentreMessageSystem (true);
		ToFirstLine ();
		yield return StartCoroutine (L (text, 0.5f));
		yield return new WaitForSeconds (2f); // could wait for tap if you know all messages are displayed the same way
		if (hideCursor)
		{
			hexControl.gazePointer.pointerDepthLimit = -1f;
			HexControl.instance.SetCursorHidden (false);
		}
		ClearAll ();
	}

	FloatingText SpawnLine (string line, bool inFrontOfFade = false, bool tapMessage = false)
	{
		// The prefab must carry a FloatingText component. The line is parented to the anchor at
		// the current stack position, and the position then advances by step. For example, with
		// step (0, -0.1, 0) the third line after ToFirstLine sits at local y -0.2.
		FloatingText fle = Instantiate (textLinePrefab).GetComponent<FloatingText>();
		fle.inFrontOfFade = inFrontOfFade;
		fle.message = line;
		fle.transform.parent = anchor;
		fle.transform.localPosition = position;
		fle.transform.localRotation = Quaternion.identity;
		fle.reverse = true;
		fle.tapMessage = tapMessage;
		position += step;
		return fle;
	}

	// Update is called once per frame
	void Update () {
	
	}
}
