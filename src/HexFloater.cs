/*
 * Moves a group of one to three hex tiles inward from a spawn distance toward its target cell on a
 * column-wrapping grid, then hands it to HexControl to land. Start sets the segment layout, a
 * random rotation if none was given, and colors (an override array, or else colors chosen to avoid
 * neighbouring cells' probable colors), then builds one child tile per segment. Each Update
 * shrinks distance and repositions the floater, adds sphere colliders below cellOverlapPoint and
 * calls LandFloater below 1. SetFlying(false) and DoDestroy report the floater gone, and
 * GetSegmentPosition maps segments through the current rotation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;

public class HexFloater: MonoBehaviour {
    HexControl hexControl;
    /// <summary>
    /// A segment's position is its column/row offset from the floater's anchor cell before
    /// rotation, and its color indexes TilePrefabs.
    /// </summary>
    public struct segment {
        public int color;
        public GameObject cellObject;
        public Vector2 position;
    }

    Vector3[] hexVerts;
    /// <summary>
    /// Multiplier on the cell centre for the floater's position; it starts at floaterStartRange and
    /// the floater lands below 1.
    /// </summary>
    public float distance;
    
    public Vector2 cell;
    float startingColliderRadius;
    static float cellOverlapPoint = 2.75f;
    static int monoGazableLayer = 17;

    public int numSegments = 0;
    /// <summary>
    /// Rotation in sixths of a turn; a negative value makes Start pick one of 0 to 5 at random.
    /// </summary>
    public float currentRotation = -1;
    public int numSegmentsOverride = -1;

    float zoomToDistance;
    bool collidersEnabled;

    public bool flying = true;
    public bool tutorialControl = false;

    public float speedMod = 1.0f;
    public Vector3 centerOfMass;
    public segment[] segments;

    public int[] colorOveride = null;

    static public int[] attemptWins = new int[4];

    HexFloater() {
        hexControl = HexControl.instance;
    }

    public bool IsHiddenAndCanBeRemoved() {
        // True only while flying, and then when the floater has a single segment or has not yet
        // come close enough for colliders.
        return (numSegments == 1 || !collidersEnabled) && flying;
    }

    public void Rotate(int amount) {
        if (amount == 0)
            return;
        
        // Adding 6 keeps the sum non-negative for turns down to -6, so rotation 0 turned by -1
        // gives 5.
        currentRotation = (currentRotation + amount + 6) % 6;

        hexControl.PlaySoundEffect(hexControl.clip_nope_rotate_more, 1);
        UpdateTransform();
    }

    // Use this for initialization
    void Start() {
        collidersEnabled = false;

        // Corners of a unit-radius hexagon at 30°, 90°, 150° and so on, so corner 0 is (0.5,
        // 0.866) and corner 1 is (1, 0).
        if (hexVerts == null) {
            hexVerts = new Vector3[6];
            for (int i=0; i<6; ++i) {
                float angle = (Mathf.PI*2)*(i + 0.5f)/6;
                hexVerts[i] = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0);
            }
        }
        
        if (numSegments == 0)
            numSegments = hexControl.getNumberSegments();
        
        segments = new segment[numSegments];
        segments[0].position = new Vector2(0, 0);
        if (numSegments > 1)
            segments[1].position = new Vector2(-1, 0);
        if (numSegments > 2)
            segments[2].position = new Vector2(-1, 1);
        

        if (currentRotation < 0)
            currentRotation = Random.Range(0, 6);

        int[] colorOrder;

        if (colorOveride != null && colorOveride.Length > 0) {
            colorOrder = colorOveride;
        }
        else {
            colorOrder = PickSafeColors();
        }

        for (int i=0; i<segments.Length; ++i)
            segments[i].color = colorOrder[i];

        // This runs after either color source, so allRed outside the tutorial forces color 0 on
        // every segment.
        if (hexControl.allRed && !hexControl.tutorial) {
            for (int i = 0; i < segments.Length; ++i)
                segments[i].color = 0;
        }

        hexControl.RegisterProbableColors(this);

        BuildMesh();
    }


    int[] PickSafeColors() {
        /* You can think of this as rolling a nColor sided dice numSegment times
         * to get a set of numbers representing the colors of a float. We generate 
         * a sorted set of random number first and then try to find a permutation that
         * is valid, i.e. matches the color of its neighboring landed tiles. Failing
         * that, we see who has the least conflicts. Every several rolls we reshuffle the
         * random numbers to see if that produces a valid set. */

        int N = segments.Length;
        int nTries = 3;
        int winningTry = nTries;

        cellData[] thisCell = new cellData[N];

        int d = hexControl.numColors;
        var RandomSet = MyUtil.GetRandomChoice(d, d);
        int[] SortedRandom = new int[hexControl.numColors];

        int[] bestColors = null;
        int minClashes = 0;
        // At most three tries, fewer with fewer colors. Try i reads the random set starting at
        // index i: with four colors and a set of [2,0,3,1], try 1 uses [0,3,1,2].
        for (int i=0; i < Mathf.Min(nTries, hexControl.numColors); ++i) {
            // Rotate the sorted set of random numbers

            // Do the roll
            for (int j = 0; j < hexControl.numColors; ++j)
                SortedRandom[j] = RandomSet[(j + i) % hexControl.numColors];

            d = hexControl.numColors;
            var colors = new int[N];

            int clashes = 0;
            for (int c = 0; c < N; c++) {
                var segmentCell = hexControl.GetRealCellPos(cell, GetSegmentPosition(c));
                int bestIndex = -1;

                int backgroundColor = (segmentCell.y >= 0 && segmentCell.y < hexControl.numRows) ?
                    hexControl.GetCell(segmentCell).probableColor : 0;

                
                // The clash table depends only on the segment's cell, which is the same on every
                // try, so it is built on the first try and reused.
                if (thisCell[c].colorClash == null) {
                    thisCell[c].colorClash = new bool[hexControl.numColors];

                    var adjCells = GetAdjacentCells(segmentCell);

                    foreach (Vector2 p in adjCells) {
                        int color = hexControl.GetCell(p).probableColor;
                        if (color != -1) {
                            if (!thisCell[c].colorClash[color])
                                thisCell[c].colorClash[color] = true;
                        }
                    }
                }

                // Loop over cycle of colors to find one that is clash free
                bestIndex = -1;
                // Only the first d entries are still unused; the first one no neighbour holds is
                // taken.
                for (int j = 0; j < d; ++j) {
                    int candidateColor = SortedRandom[j];
                    if (!thisCell[c].colorClash[candidateColor]) {
                        bestIndex = j;
                        break;
                    }
                }

                // No free color is left for this segment, so a clash is counted and the first
                // remaining color is used.
                if (bestIndex == -1) {
                    ++clashes;
                    bestIndex = 0; // Fall back to least clashing color
                }

                colors[c] = SortedRandom[bestIndex];
                // Swapping the chosen color with the last unused one and shrinking d keeps
                // segments of one float from sharing a color while colors remain.
                SortedRandom[bestIndex] = SortedRandom[d - 1];
                d--;
            }

            // The first try is always kept; the strict comparison keeps the earlier try on ties.
            if (clashes < minClashes || bestColors == null) {
                minClashes = clashes;
                bestColors = colors;
                winningTry = i;
            }

            if (clashes == 0)
                break;
        }
        attemptWins[winningTry]++;
        return bestColors;
    }


    /// <summary>
    /// Columns wrap around and rows are clipped to 0..numRows-1, with row offsets set by column
    /// parity. For (2,5) the neighbours are (2,4),(2,6),(3,6),(3,5),(1,6),(1,5); for (3,5) they are
    /// (3,4),(3,6),(4,4),(4,5),(2,4),(2,5).
    /// </summary>
    List<Vector2> GetAdjacentCells(Vector2 pos) {

        int[] ax       = new int[] { 0, 0, 1,  1, -1, -1 };
        int[] rowParityDiff0 = new int[] { -1, 1,  1, 0,  1,  0 };
        int[] rowParityDiff1 = new int[] { -1, 1, -1, 0, -1,  0 };

        int[] rpd = (pos.x % 2 == 0) ? rowParityDiff0 : rowParityDiff1;

        List<Vector2> results = new List<Vector2>();

        for (int j = 0; j < 6; ++j) {
            Vector2 adjCell = new Vector2((pos.x + ax[j] + hexControl.numColumns) % hexControl.numColumns, pos.y + rpd[j]);
            if (adjCell.y >= 0 && adjCell.y < hexControl.numRows) {
                results.Add(adjCell);
            }
        }
        return results;
    }

    // Update is called once per frame
    void Update() {

        bool bPaused = hexControl.gamePaused || hexControl.freezeEffect.IsActive();

        if (flying && !hexControl.scriptedSequence && !bPaused) {
            float newDistance = distance - Time.deltaTime*hexControl.approachSpeed*speedMod*hexControl.spawnApproachSpeedUpFactor;
            if (zoomToDistance < distance) {
                // While a zoom target is closer, the floater moves at least zoomSpeed per second,
                // but that pull stops at zoomToDistance: at distance 10, target 8, zoom step 5 and
                // normal step 0.1, it goes to 8.
                newDistance = Mathf.Min(newDistance, Mathf.Max(distance - Time.deltaTime*hexControl.zoomSpeed, zoomToDistance));
            }
            distance = newDistance;
            
            UpdateTransform();

            if (distance < cellOverlapPoint && !collidersEnabled) {
                EnableAllCollders();
            }

            if (distance < 1)
                hexControl.LandFloater(this);
        }
    }

    /// <summary>
    /// Only lowers the target; Init sets it to 100000, so a new floater has no zoom until a smaller
    /// value arrives.
    /// </summary>
    public void SetZoomToDistance(float ztd) {
        if (ztd < zoomToDistance) 
            zoomToDistance = ztd;
    }

    void UpdateTransform() {
        // The floater is turned to face the vertical axis horizontally, then rolled about its
        // local z by 60° per rotation step.
        transform.localPosition = hexControl.GetCentre(cell.x, cell.y)*distance;
        var noY = transform.localPosition;
        noY.y = 0;
        transform.localRotation = Quaternion.LookRotation(-noY.normalized, Vector3.up)*
            Quaternion.Euler(new Vector3(0, 0, 360f/6*currentRotation));
    }

    public Quaternion GetLocalQuat() {
        return Quaternion.Euler(new Vector3(0, 0, 360f/6*currentRotation));
    }

    void OnDrawGizmos() {
    }

    public void Init(int x, int y) {
        this.cell = new Vector2(x, y);
        distance = hexControl.floaterStartRange;
        zoomToDistance = 100000;

        transform.localPosition = hexControl.GetCentre(x, y).normalized*distance;
        transform.localRotation = Quaternion.LookRotation(-hexControl.GetCentre(x, y).normalized, Vector3.up);
    }

    public void OnTap() {
    }

    public void OnPointerEnter() {
        hexControl.OnFloatLookedAt(this);
    }

    void BuildMesh() {
        int planeOffset = 0;
        if (hexControl.currentStage == 6)
            planeOffset = 1;

        Vector3 com = Vector3.zero;
        
        for (int i=0; i < numSegments; i++) {
            GameObject basicCell = Instantiate(HexControl.instance.TilePrefabs[segments[i].color + planeOffset]) as GameObject;
            MyUtil.RecursiveLayerSet(basicCell.transform, monoGazableLayer);

            basicCell.transform.SetParent(transform);
            basicCell.transform.localPosition = new Vector3(0, 0, 0);

            basicCell.transform.localRotation = Quaternion.identity;
            basicCell.transform.localScale = new Vector3(1, 1, 1);

            // Segment 1 sits at corner 1 + corner 2 = (1.5, -0.866) and segment 2 at corner 0 +
            // corner 1 = (1.5, 0.866), both √3 from segment 0, the spacing of neighbouring unit
            // hexagons.
            if (i == 1)  {
                basicCell.transform.localPosition = hexVerts[1] + hexVerts[2];
                com += basicCell.transform.localPosition;
            }
            if (i == 2) {
                basicCell.transform.localPosition = hexVerts[0] + hexVerts[1];
                com += basicCell.transform.localPosition;
            }

            segments[i].cellObject = basicCell;

            basicCell.layer = monoGazableLayer;

            basicCell.AddComponent<FloatClickHandle>().hexFloater = this;
        }

        // Segment 0 at the origin adds nothing, so three segments give (3,0,0)/3 = (1,0,0).
        centerOfMass = com/numSegments;
    }

    private Vector3 HexPositionToPos(Vector2 pos) {
        bool bIsOdd = (pos.x % 2 != 0);
        return new Vector3(pos.x * 2.0f / HexControl.root3, pos.y - (bIsOdd ? 0.5f : 0.0f), 0.0f);

    }
    /// <summary>
    /// Inverse of HexPositionToPos, rounding to the nearest column and row so rotated positions
    /// snap back onto grid offsets.
    /// </summary>
    private Vector3 PositionToHexPos(Vector2 pos) {
        float nearestRoundX = Mathf.Round(pos.x * HexControl.root3 / 2.0f);
        bool bIsOdd = (nearestRoundX % 2 != 0);
        return new Vector2(nearestRoundX,
                                    Mathf.Round(pos.y + (bIsOdd ? 0.5f : 0.0f)));
    }

    /// <summary>
    /// Rotates the offset by -60° per step in plane space, then snaps it. Offset (-1,0) at rotation
    /// 1 becomes (-1.010, 0.75), which rounds to column -1 and, the column being odd, to row
    /// round(1.25) = 1, giving (-1,1).
    /// </summary>
    public Vector2 GetSegmentPosition(int i) {
        Vector2 pos = segments[i].position;

        pos = Quaternion.Euler(0, 0, -currentRotation * 360.0f / 6.0f) * HexPositionToPos(pos);
        
        return PositionToHexPos(pos);
    }

    public void SetFlying(bool b) {
        if (flying && !b) {
            HexControl.instance.NotifyFloaterGone(cell, this);
            if(collidersEnabled) {
                foreach (Transform child in transform) {
                    // A crosshair added after the colliders has none.
                    SphereCollider sc = child.GetComponent<SphereCollider>();
                    if (sc)
                        sc.enabled = false;
                }
            }

            if (crossHair)
                UnityEngine.Object.Destroy(crossHair);
        }
        flying = b;
    }

    void EnableAllCollders() {
        foreach (Transform child in transform) {
            var sc = child.gameObject.AddComponent<SphereCollider>();
            sc.radius = 1f;
        }
        collidersEnabled = true;
    }

    public void DoDestroy() {
        // A floater already landed through SetFlying(false) has reported itself gone, so it is not
        // reported again.
        if (flying) {
            HexControl.instance.NotifyFloaterGone(cell, this);
        }
        Destroy(gameObject);
    }
	
    GameObject crossHair;
	public GameObject AddCrosshair() {
        crossHair = Instantiate(hexControl.crosshairPrefab) as GameObject;
        crossHair.transform.SetParent(transform, false);
        return crossHair;
	}

    struct cellData {
        public bool[] colorClash;
    }
}
