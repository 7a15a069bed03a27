/*
 * Each frame sets the shared material's _AlphaCutoff to 1 minus currentProgress (0.7 gives 0.3).
 */
using UnityEngine;

public class ProgressIndicator : MonoBehaviour
{
    public MeshRenderer progressImage;
    [Range(0.0f, 1.0f)] public float currentProgress = 0.7f;

    void Update()
    {
        progressImage.sharedMaterial.SetFloat("_AlphaCutoff", 1 - currentProgress);     
    }
}
