/*
 * Renders a camera into a square temporary texture shown on a RawImage. While outlining is on, a
 * command buffer blurs a downscaled copy and composites it back over that texture after the camera
 * has finished. Initialize must run first, since it allocates the texture, command buffer and
 * materials that the other methods use.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class SelectionGlow : MonoBehaviour
{
    public Camera cam;
    private int texSize;
    public int downScale;
    public RawImage finalImg;

	public int kernelSize;
	public float spread;
	public float outlineIntensity;
	/// <summary>
	/// Not serialized; only SetOutlineColor sets it, and the material picks it up on the next
	/// StartOutlining call.
	/// </summary>
	[ColorUsage(true, true)] private Color outlineColor;

	
	[Tooltip("Hidden/Custom/2PassBoxBlurObject")]
	[SerializeField]
	private Shader boxBlurShader;
	
	[Tooltip("Hidden/Custom/OutlineComposer")]
	[SerializeField]
	private Shader compShader;
	
	private bool isInitialized;
    private bool outlineEnabled = false;
    private int bufferTexID;
    private int blurTexID;

	private Material blurMat;
	private Material compMat;
	
	private RenderTexture camTex;
	private CommandBuffer cb;

	/// <summary>
	/// StopOutlining runs first because it uses cb and detaches it from the camera before the
	/// buffer is released.
	/// </summary>
	private void OnDestroy()
	{
		StopOutlining();
		cb?.Release();
		ReleaseCamTex();
		ReleaseMaterial();
	}

	public void Initialize(Vector2 imageSize, RawImage image) {
		isInitialized = true;
		// The side is twice the larger image dimension: a 100x60 image gives 200.
		texSize = (int)Mathf.Max(imageSize.y * 2, imageSize.x * 2);

		finalImg = image;
		cb = new CommandBuffer();
		cb.name = "glowCommandBuffer";
		bufferTexID= Shader.PropertyToID("_bufferTex");
		blurTexID = Shader.PropertyToID("_blurTex");
		camTex = RenderTexture.GetTemporary(texSize, texSize, 1);
		cam.targetTexture = camTex;
		finalImg.texture = camTex;

		InitializeMaterials();
	}

	public void StartOutlining() {
		if (isInitialized == false)
			return;

		// Parameters are pushed on every call, even when outlining is already on; the buffer setup
		// below is done only once.
		blurMat.SetFloat("_KernelSize", kernelSize);
		blurMat.SetFloat("_Spread", spread);
			compMat.SetColor("_Color", outlineColor);

		if (outlineEnabled == true) {
			return;
		}
		outlineEnabled = true;
		cb.GetTemporaryRT(blurTexID, (texSize >> downScale), (texSize >> downScale), 1, FilterMode.Bilinear);
		cb.GetTemporaryRT(bufferTexID, texSize >> downScale, texSize >> downScale, 1, FilterMode.Bilinear);
		cam.targetTexture = camTex;
		finalImg.texture = camTex;
		
		// Copies down, blurs with pass 1 and then pass 0 between the two temporaries, and
		// composites into camTex. With texSize 200 and downScale 1, the temporaries are 100x100.
		cb.Blit(camTex, blurTexID);
		cb.Blit(blurTexID,bufferTexID,blurMat,1);
		cb.Blit(bufferTexID,blurTexID,blurMat,0);
		cb.Blit(blurTexID, camTex, compMat, 0);
		cam.AddCommandBuffer(CameraEvent.AfterEverything, cb);
	}

	public void StopOutlining() {
		if (outlineEnabled == false) {
			return;
		}
		outlineEnabled = false;
		cam.targetTexture = camTex;
		finalImg.texture = camTex;

		cb.ReleaseTemporaryRT(blurTexID);
		cb.ReleaseTemporaryRT(bufferTexID);
		cb.Clear();
		cam.RemoveCommandBuffer(CameraEvent.AfterEverything, cb);
	}

	private void InitializeMaterials() {
		blurMat = new Material(boxBlurShader);
		compMat = new Material(compShader);
		outlineIntensity = 0;
		compMat.SetFloat("_OutlineIntensity", 0);
	}

	private void ReleaseCamTex() {
		RenderTexture.ReleaseTemporary(camTex);
		cam.targetTexture = null;
	}

	private void ReleaseMaterial() {
		Destroy(blurMat);
		blurMat = null;

		Destroy(compMat);
		compMat = null;
	}

	/// <summary>
	/// Touches the material only when the value changes; InitializeMaterials starts it at 0.
	/// </summary>
	public void UpdateGlow(float intensity) {
		if (outlineIntensity != intensity) {
			outlineIntensity = intensity;
			compMat.SetFloat("_OutlineIntensity", outlineIntensity);
		}
	}
	
	public void SetOutlineColor(Color color) {
		this.outlineColor = color;
	}
	
	
}
