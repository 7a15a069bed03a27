using UnityEngine;

public class ScaleSizeMatSetter : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Runs only from the inspector's context menu. It writes the shared material, so every
    /// renderer using that material gets these values.
    /// </summary>
    [ContextMenu("Set Now")]
    public void DoSet()
    {
        Material mat = GetComponent<MeshRenderer>().sharedMaterial;
        mat.SetFloat("scaleX", transform.localScale.x);
        mat.SetFloat("scaleY", transform.localScale.y);
        mat.SetFloat("posX", transform.localPosition.x);
        mat.SetFloat("posY", transform.localPosition.y);
        mat.SetFloat("sizeX", 1.34f);
        mat.SetFloat("sizeY", 0.7f);


    }
}
