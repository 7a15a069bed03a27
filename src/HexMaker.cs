/*
 * Holds inspector-set face and detail color pairs, face, detail and rim meshes, a source prefab,
 * per-part alpha values and a rim color; its methods do nothing.
 */
using UnityEngine;

public class HexMaker : MonoBehaviour {
    [System.Serializable]
    public class ColorDesign {
        public Color face;
        public Color detail;
    }
    public ColorDesign[] colors;

    
    public Mesh coloredPart;
    public Mesh detailMesh;
    public Mesh rimMesh;
    public GameObject PrefabSource;

    public float alphaFace;
    public float alphaDetail;
    public float alphaRim;


    public Color rimColor;

    // Use this for initialization
    void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	}

    void MakeHexes() {
    }
}
