/*
 * Publishes the most recently awakened instance through a static field and holds the ground mesh
 * renderer reference.
 */
using UnityEngine;

public class NoMansLandVisualizer : MonoBehaviour
{
    public static NoMansLandVisualizer instance;

    public MeshRenderer groundMesh;

    void Awake()
    {
        instance = this;
    }

    public void SetRedSideBlend(Texture2D blendTex)
    {
    }
    public void SetBlueSideBlend(Texture2D blendTex)
    {
    }
}
