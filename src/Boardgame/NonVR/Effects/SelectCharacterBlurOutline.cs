/*
 * Renders a character camera into an offscreen texture and turns it into a downscaled, blurred
 * copy published as the global shader texture _BlurOutlineTex. Initialize must run before the
 * other calls: it replaces the camera's target with a new source texture, computes the downscaled
 * size and creates the destination texture. GetOutlinedRenderTexture then shrinks the source and
 * runs two blur passes into the destination, while GetRenderTexture copies the source unblurred.
 * OnDestroy releases both textures and detaches the camera.
 */
using UnityEngine;

namespace Boardgame.NonVR.Effects
{
    public class SelectCharacterBlurOutline : MonoBehaviour
    {
        [SerializeField] private int kernelSize = 3;
        [SerializeField] private int downscaleFactor = 2;
        [SerializeField] private Vector2 customRenderTextureSize = Vector2.zero;

        [SerializeField] private Material blurMat;
        [SerializeField] private Camera characterCamera;
        [SerializeField] private Light pieceLight;
        
        private RenderTexture _srcTexture;
        private RenderTexture _dstTexture;

        private int _texWidth;
        private int _texHeight;

        /// <summary>
        /// Default source size of 768 by 768 with a 32-bit depth buffer, used when no custom size
        /// is set.
        /// </summary>
        private static readonly int WIDTH = 1536 >> 1;
        private static readonly int HEIGHT = 1536 >> 1;
        private static readonly int DEPTH = 32;
        
        private static readonly int kernelSizeID = Shader.PropertyToID("_KernelSize");
        private static readonly int blurTextureID = Shader.PropertyToID("_BlurOutlineTex");

        public RenderTexture GetSourceTexture => _srcTexture;
        
        public void Initialize()
        {
            // Destroy and release the old render texture if it exists.
            if (characterCamera.targetTexture != null)
            {
                RenderTexture old = characterCamera.targetTexture;
                old.DiscardContents();
                // The camera's previous target is released before being replaced.
                old.Release();
                
                characterCamera.targetTexture = null;
            }
            
            // Create a new render texture.
            if (customRenderTextureSize != Vector2.zero)
            {
                // A custom size is truncated to whole pixels.
                _srcTexture = new RenderTexture((int) customRenderTextureSize.x, (int) customRenderTextureSize.y, DEPTH);
            }
            else
            {
                _srcTexture = new RenderTexture(WIDTH, HEIGHT, DEPTH);
            }
                
            // assign render texture to character camera
            characterCamera.targetTexture = _srcTexture;
            
            // downscaleFactor is a shift count: the default 2 divides each side by 4, so 768
            // becomes 192.
            _texWidth = _srcTexture.width >> downscaleFactor;
            _texHeight = _srcTexture.height >> downscaleFactor;

            blurMat.SetFloat(kernelSizeID, kernelSize);
            
            // create destination texture
            if (null == _dstTexture)
            {
                // Created only once, so a later Initialize with another size keeps the first
                // destination size.
                _dstTexture = new RenderTexture(_texWidth, _texHeight, _srcTexture.depth);
            }
        }

        public void GetOutlinedRenderTexture()
        {
            // Temporary textures at the downscaled size, released as soon as the passes finish.
            RenderTexture interpolation = RenderTexture.GetTemporary(_texWidth, _texHeight);
            RenderTexture downscaledTex = RenderTexture.GetTemporary(_texWidth, _texHeight);

            Graphics.Blit(_srcTexture,     downscaledTex                   );
            // Blur pass 0 runs on the downscaled copy and pass 1 writes the result into the
            // destination.
            Graphics.Blit(downscaledTex,   interpolation,   blurMat,      0);
            Graphics.Blit(interpolation,   _dstTexture,          blurMat, 1);
            
            RenderTexture.ReleaseTemporary(interpolation);
            RenderTexture.ReleaseTemporary(downscaledTex);

            Shader.SetGlobalTexture(blurTextureID, _dstTexture);
        }

        public void GetRenderTexture()
        {
            Graphics.Blit(_srcTexture, _dstTexture);
        }

        private void OnDestroy()
        {
            CheckAndDestroyAllTextures();
        }

        private void CheckAndDestroyAllTextures()
        {
            if (_srcTexture != null)
            {
                _srcTexture.DiscardContents();
                _srcTexture.Release();
                _srcTexture = null;
            }
            
            if (_dstTexture != null)
            {
                _dstTexture.DiscardContents();
                _dstTexture.Release();
                _dstTexture = null;
            }
            
            // The camera target is cleared so it no longer points at a released texture.
            characterCamera.targetTexture = null;
        }

        public bool EnableLight
        {
            set => pieceLight.enabled = value;
        }
    }
}
