/*
 * Builds the game's prefabs in code and fills its Resources entries: RegisterResources puts six
 * coloured tile prefabs and two materials under path keys, and each public factory returns a new
 * prefab root every time it is called. Every factory starts from Prefab, hangs child quads, labels
 * and canvases made through SceneParts below the root, then fills the tuning fields of the game
 * component it added. The map, controls and scores panels share one shape, root, then
 * ControlPanelRotator, then panel, and hand panel and rotator, with TurnCurve and a one-second
 * duration, to the component that animates them. Taps are wired by OnClick, which pairs a collider
 * with an EventTrigger that calls a method named by string.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The game's prefabs and its Resources folder, built in code with blank art.
public static class ScenePrefabs
{
	/// <summary>
	/// One entry per stage, giving its planet count; StageMaps builds one map per entry. Each entry
	/// must be at least 2, since the planet spacing divides by the count minus one.
	/// </summary>
	static readonly int[] planetsPerStage = { 3, 5, 6, 7, 7, 8, 8 };
	/// <summary>
	/// One tile prefab per colour, registered as TilePrefabs/Tile0 to TilePrefabs/Tile5 in this
	/// order.
	/// </summary>
	static readonly Color[] tileColors = { Color.red, Color.green, Color.blue, new Color(1f, 0.4f, 0.8f), Color.yellow, new Color(1f, 0.5f, 0f) };

	/// <summary>
	/// StageMaps cycles through these by stage plus planet index, so neighbouring stages start on
	/// different colours.
	/// </summary>
	static readonly Color[] planetColors = { new Color(0.8f, 0.5f, 0.3f), new Color(0.6f, 0.6f, 0.6f), new Color(0.3f, 0.5f, 0.8f), new Color(0.8f, 0.7f, 0.4f), new Color(0.5f, 0.7f, 0.4f) };

	public static void RegisterResources()
	{
		for (int i = 0; i < tileColors.Length; i++)
		{
			GameObject tile = SceneParts.MakePrefab("Tile" + i);
			MeshRenderer r = SceneParts.Quad("GameObject", tile.transform);
			r.sharedMaterial.color = tileColors[i];
			Resources.Register("TilePrefabs/Tile" + i, tile);
		}
		Resources.Register("Materials/powered", SceneParts.Mat("powered"));
		Resources.Register("Materials/unpowered", SceneParts.Mat("unpowered"));
	}

	// A prefab root whose components are added once it is an asset, so none of them wakes.
	static GameObject Prefab(string name, params Type[] components)
	{
		GameObject go = SceneParts.MakePrefab(name);
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	static TextMeshPro Label(string name, Transform parent, string text)
	{
		TextMeshPro t = SceneParts.Make(name, parent, typeof(MeshRenderer), typeof(TextMeshPro)).GetComponent<TextMeshPro>();
		t.text = text;
		return t;
	}

	/// <summary>
	/// The BoxCollider gives the event system's pointer raycast something to hit on a 3D object.
	/// The method is named by string, so it must exist on target under that exact name.
	/// </summary>
	static void OnClick(GameObject go, Component target, string method)
	{
		go.AddComponent<BoxCollider>();
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerClick;
		entry.callback.AddPersistentListener(target, method);
		go.AddComponent<EventTrigger>().triggers.Add(entry);
	}

	// Panels turn in from behind: the curve runs from 1 (turned away) to 0 (facing).
	static AnimationCurve TurnCurve() { return AnimationCurve.EaseInOut(0, 1, 1, 0); }

	// A line of text for TextMessageSystem and InGameMenu: hidden until its texture is ready.
	public static GameObject TextLine()
	{
		GameObject go = Prefab("TextLine", typeof(MeshFilter), typeof(MeshRenderer), typeof(AudioSource), typeof(FloatingText), typeof(DigitizeLines));
		go.GetComponent<MeshFilter>().sharedMesh = new Mesh();
		MeshRenderer r = go.GetComponent<MeshRenderer>();
		r.sharedMaterial = SceneParts.Mat("TextLine");
		r.enabled = false;
		// A wide strip, 22 times as wide as it is tall.
		go.transform.localScale = new Vector3(6.6f, 0.3f, 1f);
		FloatingText ft = go.GetComponent<FloatingText>();
		ft.duration = 3f;
		ft.fadeInTime = 0.5f;
		ft.fadeOutTime = 0.4f;
		ft.fadeInCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		ft.fadeOutCurve = AnimationCurve.EaseInOut(0, 1, 1, 2);
		ft.appear = SceneParts.Clip("textAppear", 0.4f);
		ft.disappear = SceneParts.Clip("textDisappear", 0.4f);
		return go;
	}

	// A stage panel of the level select: flies in from behind, a tap picks it.
	public static GameObject SelectLevelPanel()
	{
		GameObject go = Prefab("SelectLevelPanel", typeof(FlyIn), typeof(LevelSelectTarget));
		FlyIn fly = go.GetComponent<FlyIn>();
		fly.duration = 1.5f;
		fly.scale = 20f;
		fly.approachCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
		// The visible card is a child quad scaled 1.5 by 0.8. The text and image canvas sit beside
		// it under the root and are left empty here.
		SceneParts.Quad("Panel", go.transform).transform.localScale = new Vector3(1.5f, 0.8f, 1f);
		Transform canvas = SceneParts.Make("Canvas", go.transform, typeof(Canvas)).transform;
		SceneParts.UIText("Text", canvas, "");
		SceneParts.Add<Image>("Image", canvas);
		// The tap lands on the root's collider and calls LevelSelectTarget.OnClick.
		OnClick(go, go.GetComponent<LevelSelectTarget>(), "OnClick");
		return go;
	}

	// The system map panel; HexControl puts a stage's map objects into its controlsPanel. It is not
	// dismissable: its flow is driven by its own taps.
	public static GameObject PlanetMap()
	{
		GameObject go = Prefab("PlanetMap", typeof(PlanetPanelControl), typeof(PanelRotate));
		Transform rotator = SceneParts.Make("ControlPanelRotator", go.transform).transform;
		Transform panel = SceneParts.Make("ControlsPanel", rotator).transform;
		SceneParts.Quad("Grid", panel);
		PlanetPanelControl pc = go.GetComponent<PlanetPanelControl>();
		pc.controlsPanel = panel;
		// The label hangs off the rotator beside the panel, 0.25 below its centre, so it turns
		// with the panel.
		pc.text = Label("MapText", rotator, "");
		pc.text.transform.localPosition = new Vector3(0, -0.25f, 0);
		// Both icon prefabs are separate prefab roots, made anew on every call to PlanetMap.
		pc.hexedIconPrefab = Prefab("hexedPlanet", typeof(SpriteRenderer));
		pc.currentIconPrefab = Prefab("CurrentPlanet", typeof(SpriteRenderer), typeof(MeshFlasher));
		pc.currentIconPrefab.GetComponent<MeshFlasher>().periods = new float[] { 0.4f, 0.2f };
		pc.iconScale = 0.05f;
		pc.currentIconScale = 0.06f;
		pc.initialWait = 1f;
		pc.endWait = 1f;
		pc.moveTime = 1.5f;
		pc.volume = 0.5f;
		pc.startTime = 2205f;
		pc.endTime = 17640f;
		pc.charDelay = 0.03f;
		pc.minChars = 4;
		PanelRotate pr = go.GetComponent<PanelRotate>();
		pr.panel = panel.gameObject;
		pr.panelRotator = rotator;
		pr.rotateInCurve = TurnCurve();
		pr.rotateDuration = 1f;
		return go;
	}

	// One map a stage: a planet for each of its levels, each on its orbit with its hexed icon.
	public static GameObject[] StageMaps()
	{
		// One map per planetsPerStage entry, named SystemMap1 upward.
		GameObject[] maps = new GameObject[planetsPerStage.Length];
		for (int s = 0; s < maps.Length; s++)
		{
			GameObject map = Prefab("SystemMap" + (s + 1), typeof(MapObjects), typeof(MapObjectParams));
			map.GetComponent<MapObjectParams>().fadeInDir = new Vector2(1f, 0f);
			int n = planetsPerStage[s];
			for (int i = 0; i < n; i++)
			{
				// Planets spread evenly from -0.3 to 0.3. With n = 3, x is -0.3, 0 and 0.3.
				float x = -0.3f + 0.6f * i / (n - 1);
				MeshRenderer orbit = SceneParts.Quad("Orbit" + i, map.transform);
				orbit.transform.localPosition = new Vector3(-0.45f, 0, 0);
				// Each orbit is centred at -0.45 and scaled to twice the planet's distance from
				// that point, so a unit quad's edge reaches the planet. For x = -0.3 the scale is
				// 0.3, which puts the edge at -0.45 + 0.15 = -0.3.
				orbit.transform.localScale = Vector3.one * 2f * (x + 0.45f);
				GameObject planet = SceneParts.Make("Planet" + i, map.transform, typeof(SpriteRenderer), typeof(CraterPlanet));
				planet.tag = "Planet";
				// Planets alternate below and above the axis. Even i gives i % 2 * 2 - 1 = -1, so
				// y = -0.04; odd i gives +0.04.
				planet.transform.localPosition = new Vector3(x, 0.04f * (i % 2 * 2 - 1), 0);
				planet.transform.localScale = Vector3.one * 0.04f;
				CraterPlanet cp = planet.GetComponent<CraterPlanet>();
				// For stage 2, planet 4, the index is (2 + 4) % 5 = 1, the grey.
				Color c = planetColors[(s + i) % planetColors.Length];
				cp.mainColor = c;
				// Craters take the main colour at 70% brightness and are fully opaque.
				cp.craterColor = new Color(c.r * 0.7f, c.g * 0.7f, c.b * 0.7f);
				// The amount steps 0.2, 0.3, and so on up to 0.6, then repeats from the sixth
				// planet.
				cp.craterAmount = 0.2f + 0.1f * (i % 5);
				SceneParts.Make("hexed", planet.transform, typeof(SpriteRenderer));
			}
			maps[s] = map;
		}
		return maps;
	}

	static GameObject Part(string name, Transform parent, string label)
	{
		// A null label gives a plain quad and any other string gives a text label; the caller gets
		// the GameObject either way.
		return label == null ? SceneParts.Quad(name, parent).gameObject : Label(name, parent, label).gameObject;
	}

	// The controls diagram for the headset's touchpad.
	public static GameObject ControlsDiagram()
	{
		GameObject go = Prefab("ControlsDiagram", typeof(ControlsAnimation));
		ControlsAnimation ca = go.GetComponent<ControlsAnimation>();
		ca.panelRotator = SceneParts.Make("ControlPanelRotator", go.transform).transform;
		Transform p = SceneParts.Make("ControlsPanel", ca.panelRotator).transform;
		ca.panel = p.gameObject;
		SceneParts.Quad("Grid", p);
		ca.gearvr = Part("GearVR", p, null);
		ca.hex = Part("Hex", p, null);
		ca.uparrow = Part("UpArrow", p, null);
		ca.downarrow = Part("DownArrow", p, null);
		ca.forwardarrow = Part("ForwardArrow", p, null);
		ca.swipeToRotate = Part("SwipeToRotate", p, "SWIPE TO ROTATE");
		ca.freeze = Part("Freeze", p, "FREEZE");
		ca.laser = Part("Laser", p, "LASER");
		ca.emp = Part("EMP", p, "EMP");
		ca.q1 = Part("Q1", p, "?");
		ca.q2 = Part("Q2", p, "?");
		ca.flashPeriod = 0.5f;
		ca.rotateInCurve = TurnCurve();
		ca.rotateDuration = 1f;
		return go;
	}

	// The controls diagram for the tracked remote.
	public static GameObject ControlsDiagramMalibu()
	{
		GameObject go = Prefab("ControlsDiagramMalibu", typeof(ControlsAnimationMalibu));
		ControlsAnimationMalibu ca = go.GetComponent<ControlsAnimationMalibu>();
		ca.panelRotator = SceneParts.Make("ControlPanelRotator", go.transform).transform;
		Transform p = SceneParts.Make("ControlsPanel", ca.panelRotator).transform;
		ca.panel = p.gameObject;
		SceneParts.Quad("Grid", p);
		// MalibuRotate and MalibuSwipe are empty group objects that parent MalibuRotate0/1 and
		// MalibuTouchpad.
		ca.malibuRotate = SceneParts.Make("MalibuRotate", p);
		ca.malibuRotate0 = Part("MalibuRotate0", ca.malibuRotate.transform, null);
		ca.malibuRotate1 = Part("MalibuRotate1", ca.malibuRotate.transform, null);
		ca.malibuSwipe = SceneParts.Make("MalibuSwipe", p);
		ca.malibuTouchpad = Part("MalibuTouchpad", ca.malibuSwipe.transform, null);
		ca.uparrow = Part("UpArrow", p, null);
		ca.downarrow = Part("DownArrow", p, null);
		ca.swipeToRotate = Part("SwipeToRotate", p, "ROTATE WITH WRIST");
		ca.freeze = Part("Freeze", p, "FREEZE");
		ca.laser = Part("Laser", p, "LASER");
		ca.emp = Part("EMP", p, "EMP");
		ca.q1 = Part("Q1", p, "?");
		ca.q2 = Part("Q2", p, "?");
		ca.q3 = Part("Q3", p, "?");
		ca.flashPeriod = 0.5f;
		ca.rotateInCurve = TurnCurve();
		ca.rotateDuration = 1f;
		return go;
	}

	// The infinite-mode scores panel: three views, a tap moves to the next.
	public static GameObject ScoresPanel()
	{
		GameObject go = Prefab("ScoresPanel", typeof(ScoresAnimation));
		ScoresAnimation sa = go.GetComponent<ScoresAnimation>();
		sa.panelRotator = SceneParts.Make("ControlPanelRotator", go.transform).transform;
		// Unlike the other panels, the panel here is the quad itself, with the canvas beneath it.
		sa.panel = SceneParts.Quad("Panel", sa.panelRotator).gameObject;
		sa.canvas = SceneParts.Make("Canvas", sa.panel.transform, typeof(Canvas));
		sa.viewHeadings = new string[] { "AROUND ME", "FRIENDS", "TOP SCORES" };
		// The heading starts on the first view's title; all three titles stay in viewHeadings.
		sa.viewHeading = SceneParts.UIText("Heading", sa.canvas.transform, sa.viewHeadings[0]);
		sa.viewHeading.transform.localPosition = new Vector3(0, 170f, 0);
		sa.textPrefab = Prefab("ScoreText", typeof(Text));
		sa.rotateInCurve = TurnCurve();
		sa.rotateDuration = 1f;
		sa.flashPeriod = 0.5f;
		sa.spacing = -30f;
		sa.waitPeriod = 0.1f;
		// The name and score columns start on the same row, 270 apart horizontally.
		sa.namesStartPos = new Vector3(-120f, 120f, 0);
		sa.scoresStartPos = new Vector3(150f, 120f, 0);
		OnClick(go, sa, "OnPanelClick");
		return go;
	}
}
