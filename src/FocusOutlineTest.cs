/*
 * Outlines this object's child renderers by drawing them again with a copy of the outline material
 * through a command buffer on the main camera. The child materials and the copy both get the same
 * stencil ID. Space detaches or reattaches the buffer, and the buffer is released when the object
 * is destroyed.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class FocusOutlineTest : MonoBehaviour
{
    
    public int layer;
    
    private Mesh mesh;
    private Renderer smr;
    private CommandBuffer cb;
    private bool isOutlining;
    private Material matInstance;

    public int stencilID = 6;

    // I.e. 17, AfterForwardAlpha

    private CameraEvent camEvent = CameraEvent.AfterForwardAlpha;
    public Material outlineMat;

    // Use this for initialization
    void Start ()
{
    Renderer[] smrs = GetComponentsInChildren<Renderer>();

    cb = new CommandBuffer();
    // A copy is made so the stencil ID is set without changing the shared outline asset.
    matInstance = Instantiate(outlineMat);
    matInstance.SetInt("_StencilID", stencilID);
    foreach (var childRend in smrs)
    {
        // Reading renderer.material creates a per-renderer instance, so the shared child materials
        // are left unchanged.
        childRend.material.SetInt("_StencilID", stencilID);
    }

    for (int i = 0; i < smrs.Length; i++)
    {
        cb.DrawRenderer(smrs[i], matInstance);
    }

    // update cb.
    cb.name = "Outline";

    // set the camera event
    Camera.main.AddCommandBuffer(camEvent, cb);

    isOutlining = true;
}

void OnDestroy()
{
    // The buffer is removed only while attached, because the Space toggle may already have removed
    // it.
    if (isOutlining)
        Camera.main.RemoveCommandBuffer(camEvent, cb);
    cb?.Release();
}

// Update is called once per frame
void Update()
{

    // capture a key event to toggle the command buffer.
    if (Input.GetKeyDown(KeyCode.Space))
    {
        if (isOutlining)
        {
            // This removes every command buffer on the main camera, not only this one.
            Camera.main.RemoveAllCommandBuffers();
            isOutlining = false;
        }

        else
        {
            Camera.main.AddCommandBuffer(camEvent, cb);
            isOutlining = true;
        }
    }
}
}
