/*
 * Points the attached camera at a 256x256 render texture. On request, it writes a downscaled copy
 * to a destination texture, blurred with two passes of blurMat, and publishes that as the global
 * _BlurOutlineTex.
 */
using UnityEngine;

[RequireComponent (typeof (Camera))]
public class RenderTexBlurOutline : MonoBehaviour {
	
	public Material blurMat;

	public RenderTexture _srcTexture;

	private static readonly int WIDTH = 256;
	private static readonly int HEIGHT = 256;
	private static readonly int DEPTH = 32;
	/// <summary>
	/// Static, so every instance shares one destination; only the first Awake creates it, at that
	/// instance's downscaled size.
	/// </summary>
	private static RenderTexture _dstTexture = null;

	public int kernelSize = 3;
	public int downscaleFactor = 2;

	private int _texWidth;
	private int _texHeight;
	
	
	private static readonly int kernelSizeID = Shader.PropertyToID ("_KernelSize");
	private static readonly int blurTextureID = Shader.PropertyToID("_BlurOutlineTex");
	
	void Awake () {
		_srcTexture = new RenderTexture (WIDTH, HEIGHT, DEPTH);
		GetComponent<Camera> ().targetTexture = _srcTexture;
		
		// downscaleFactor is a shift amount: 2 gives 256 >> 2 = 64 pixels per side.
		_texWidth = _srcTexture.width >> downscaleFactor;
		_texHeight = _srcTexture.height >> downscaleFactor;

		blurMat.SetFloat (kernelSizeID, kernelSize);

		if (null == _dstTexture) {
			_dstTexture = new RenderTexture (_texWidth, _texHeight, _srcTexture.depth);
		}
	}

	public void GetOutlinedRenderTexture()
	{
		RenderTexture t1 = RenderTexture.GetTemporary (_texWidth, _texHeight);
		RenderTexture t2 = RenderTexture.GetTemporary (_texWidth, _texHeight);

		Graphics.Blit (_srcTexture, t2);

		// Runs pass 0 and then pass 1 of blurMat through two temporaries, which are released right
		// after.
		Graphics.Blit (t2, t1, blurMat, 0);
		Graphics.Blit (t1, _dstTexture, blurMat, 1);

		RenderTexture.ReleaseTemporary(t1);
		RenderTexture.ReleaseTemporary(t2);
		Shader.SetGlobalTexture(blurTextureID, _dstTexture);
	}

	/// <summary>
	/// Copies the unblurred image into the shared destination, without setting the global texture.
	/// </summary>
	public void GetRenderTexture() {
		Graphics.Blit(_srcTexture, _dstTexture);
	}
}
