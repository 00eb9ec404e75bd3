/*
 * Lets the master client, or a client in offline mode, paint onto a target mesh by raycasting from
 * a brush transform, and mirrors the strokes to other clients through Photon. Each FixedUpdate
 * casts a disc of parallel rays, turns their texture coordinates into canvas pixels, and writes a
 * palette index and its colour into full-canvas arrays. With render patches on, the same writes
 * also go to 64 × 64 per-patch arrays and set draw and send flags. Draw flags are cleared every
 * few fixed frames by re-uploading each flagged patch and blitting it into a shared RenderTexture.
 * Send flags become queued messages every queueUpdateRate seconds, and OnPhotonSerializeView
 * writes at most one per sendRate. Receivers validate each patch and blit it the same way, so
 * Start must run first to build the palette, buffers and textures and to register the message
 * type.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bowser.PaintingRoom
{
    /// <summary>
    /// Implements IPunObservable so that Photon calls OnPhotonSerializeView on this component for
    /// the PhotonView that observes it.
    /// </summary>
    public class MiniPaintingTest : MonoBehaviour, IPunObservable
    {
        private const byte NETWORK_MESSAGE_ID = 254;

        [Tooltip("Must be Power of Two")]
        public int resolution = 1024;

        public Transform paintBrush;
        [Header("Painting")]
        public int rayCastSpread = 5;
		/// <summary>
		/// World-space distance between neighbouring rays along the brush's right and up axes. With
		/// rayCastSpread 5, the disc reaches about 0.15 units from the centre.
		/// </summary>
		public float spread = 0.03f;
		public float rayDistance = 100f;
		/// <summary>
		/// Only lengthens the debug and gizmo lines. The raycasts themselves start at the brush
		/// position.
		/// </summary>
		public float rayDepthOffset = 1f;
		public LayerMask targetMask;
		public Renderer targetRenderer;
		public Collider targetCollider;
		/// <summary>
		/// Half-width in pixels of the block filled around each hit pixel. A value of 1 fills a 3 ×
		/// 3 block, but with pixelFillCircle it fills only the centre pixel, because the circle
		/// test is strict.
		/// </summary>
		public int pixelFillSpread = 1;
		public Renderer paintBrushTipRenderer;
        public bool pixelFillCircle;

        [Header("Processing")]
        public int localUpdateRenderPatchesFrameInterval = 2;

        [Header("Networking")]
        public float queueUpdateRate = 0.2f;
        /// <summary>
        /// Minimum seconds between patch messages written to the Photon stream. Each write carries
        /// at most one patch.
        /// </summary>
        public float sendRate = 0.5f;
        public float processRate = 0.5f;

        [Header("Render Patches")]
        public bool useRenderPatches;
        public Material copyPatchMaterial;

        [Header("Testing")]
        public bool textureApply;
        public bool textureRead;

        /// <summary>
        /// Start replaces this with the runtime palette, so these initial entries matter only
        /// before Start runs.
        /// </summary>
        public Color32[] colors = new Color32[]
        {
            new Color32(000, 000, 000, 255),
            new Color32(255, 000, 000, 255),
            new Color32(000, 255, 000, 255),
            new Color32(000, 000, 255, 255),
            new Color32(000, 000, 000, 255),
        };

        /// <summary>
        /// Canvas texture, used only when useRenderPatches is off.
        /// </summary>
        private Texture2D texture;
        /// <summary>
        /// Render target that every patch texture is blitted into in patch mode. It is the texture
        /// the target material shows.
        /// </summary>
        private RenderTexture canvasTexture;
        private Texture2D[] patchTextures;

        /// <summary>
        /// Full-canvas palette indices and colours, indexed y * resolution + x. Both are written in
        /// both modes, but only colorData is ever uploaded, and only in non-patch mode.
        /// </summary>
        private byte[] canvasData;
        private Color32[] colorData;

        private Material canvasMaterial;
        private Material brushMaterial;
        private Material copyPatchMaterialInstance;
        /// <summary>
        /// Current brush palette index. A byte holds 0..255, which matches the 256-entry palette
        /// that Start installs.
        /// </summary>
        private byte colorIndex = 1;

        private const int MAX_RAYCAST_HITS = 8;
        /// <summary>
        /// Shared hit buffer for RaycastNonAlloc. Each cast overwrites it, so FixedUpdate copies
        /// the central hit point out before casting the spread rays.
        /// </summary>
        private RaycastHit[] raycastHits;

        /// <summary>
        /// Patches per side (resolution / 64). A patch index is patchY * renderPatchSubdivisions +
        /// patchX.
        /// </summary>
        private int renderPatchSubdivisions;
        private int patchResolution;
        /// <summary>
        /// Set when a patch's indices change locally, and cleared once the patch has been uploaded
        /// and blitted.
        /// </summary>
        private bool[] dirtyPatchesDraw;
        /// <summary>
        /// Per-patch copies of indices and colours, each 64 × 64 and laid out row by row. In patch
        /// mode these arrays, not the full-canvas ones, feed the textures and the messages.
        /// </summary>
        private byte[][] patchCanvasData;
        private Color32[][] patchColorData;
        /// <summary>
        /// Set together with the draw flag, but cleared on its own schedule when the patch is
        /// turned into a queued message.
        /// </summary>
        private bool[] dirtyPatchesSend;
        private float nextQueueUpdateRate;
        private float nextSendTime;

        /// <summary>
        /// Holds the latest pending message per patch id. The queue holds each pending id once, in
        /// the order it first became dirty, so a patch repainted before sending goes out once with
        /// its newest state.
        /// </summary>
        private Dictionary<byte, UncompressedPatchNetworkMessage> messagesToSendById;
        private System.Collections.Generic.Queue<byte> messageIdSendQueue;
        private int fixedframeCount;
        private float nextProcessTime;
        private System.Collections.Generic.Queue<byte> messageIdProcessQueue;
        private Dictionary<byte, UncompressedPatchNetworkMessage> messagesToProcessById;

        /// <summary>
        /// Only the master client, or any client in offline mode, reads input and paints. Other
        /// clients only receive patches.
        /// </summary>
        private bool IsPaintingClient => PhotonNetwork.IsMasterClient || PhotonNetwork.OfflineMode;

        private void OnValidate()
        {
            localUpdateRenderPatchesFrameInterval = Mathf.Max(1, localUpdateRenderPatchesFrameInterval);
        }

        private void Start()
        {
            // Checked before anything is allocated, so Start stops here on a bad value.
            if (!Mathf.IsPowerOfTwo(resolution))
            {
                throw new System.Exception($"Resolution must be PowerOfTwo. Current={resolution}");
            }

            // Installs a 256-entry palette, so every byte value is a valid index, and index 0 is
            // the colour ResetData fills the canvas with. Messages carry indices into this table,
            // so every client must use the same order.
            colors = new Color32[]
{
            new Color32(000, 000, 000, 255),
            new Color32(128, 000, 000, 255),
            new Color32(000, 128, 000, 255),
            new Color32(128, 128, 000, 255),
            new Color32(000, 000, 128, 255),
            new Color32(128, 000, 128, 255),
            new Color32(000, 128, 128, 255),
            new Color32(192, 192, 192, 255),
            new Color32(128, 128, 128, 255),
            new Color32(255, 000, 000, 255),
            new Color32(000, 255, 000, 255),
            new Color32(255, 255, 000, 255),
            new Color32(000, 000, 255, 255),
            new Color32(255, 000, 255, 255),
            new Color32(000, 255, 255, 255),
            new Color32(255, 255, 255, 255),
            new Color32(000, 000, 000, 255),
            new Color32(000, 000, 095, 255),
            new Color32(000, 000, 135, 255),
            new Color32(000, 000, 175, 255),
            new Color32(000, 000, 215, 255),
            new Color32(000, 000, 255, 255),
            new Color32(000, 095, 000, 255),
            new Color32(000, 095, 095, 255),
            new Color32(000, 095, 135, 255),
            new Color32(000, 095, 175, 255),
            new Color32(000, 095, 215, 255),
            new Color32(000, 095, 255, 255),
            new Color32(000, 135, 000, 255),
            new Color32(000, 135, 095, 255),
            new Color32(000, 135, 135, 255),
            new Color32(000, 135, 175, 255),
            new Color32(000, 135, 215, 255),
            new Color32(000, 135, 255, 255),
            new Color32(000, 175, 000, 255),
            new Color32(000, 175, 095, 255),
            new Color32(000, 175, 135, 255),
            new Color32(000, 175, 175, 255),
            new Color32(000, 175, 215, 255),
            new Color32(000, 175, 255, 255),
            new Color32(000, 215, 000, 255),
            new Color32(000, 215, 095, 255),
            new Color32(000, 215, 135, 255),
            new Color32(000, 215, 175, 255),
            new Color32(000, 215, 215, 255),
            new Color32(000, 215, 255, 255),
            new Color32(000, 255, 000, 255),
            new Color32(000, 255, 095, 255),
            new Color32(000, 255, 135, 255),
            new Color32(000, 255, 175, 255),
            new Color32(000, 255, 215, 255),
            new Color32(000, 255, 255, 255),
            new Color32(095, 000, 000, 255),
            new Color32(095, 000, 095, 255),
            new Color32(095, 000, 135, 255),
            new Color32(095, 000, 175, 255),
            new Color32(095, 000, 215, 255),
            new Color32(095, 000, 255, 255),
            new Color32(095, 095, 000, 255),
            new Color32(095, 095, 095, 255),
            new Color32(095, 095, 135, 255),
            new Color32(095, 095, 175, 255),
            new Color32(095, 095, 215, 255),
            new Color32(095, 095, 255, 255),
            new Color32(095, 135, 000, 255),
            new Color32(095, 135, 095, 255),
            new Color32(095, 135, 135, 255),
            new Color32(095, 135, 175, 255),
            new Color32(095, 135, 215, 255),
            new Color32(095, 135, 255, 255),
            new Color32(095, 175, 000, 255),
            new Color32(095, 175, 095, 255),
            new Color32(095, 175, 135, 255),
            new Color32(095, 175, 175, 255),
            new Color32(095, 175, 215, 255),
            new Color32(095, 175, 255, 255),
            new Color32(095, 215, 000, 255),
            new Color32(095, 215, 095, 255),
            new Color32(095, 215, 135, 255),
            new Color32(095, 215, 175, 255),
            new Color32(095, 215, 215, 255),
            new Color32(095, 215, 255, 255),
            new Color32(095, 255, 000, 255),
            new Color32(095, 255, 095, 255),
            new Color32(095, 255, 135, 255),
            new Color32(095, 255, 175, 255),
            new Color32(095, 255, 215, 255),
            new Color32(095, 255, 255, 255),
            new Color32(135, 000, 000, 255),
            new Color32(135, 000, 095, 255),
            new Color32(135, 000, 135, 255),
            new Color32(135, 000, 175, 255),
            new Color32(135, 000, 215, 255),
            new Color32(135, 000, 255, 255),
            new Color32(135, 095, 000, 255),
            new Color32(135, 095, 095, 255),
            new Color32(135, 095, 135, 255),
            new Color32(135, 095, 175, 255),
            new Color32(135, 095, 215, 255),
            new Color32(135, 095, 255, 255),
            new Color32(135, 135, 000, 255),
            new Color32(135, 135, 095, 255),
            new Color32(135, 135, 135, 255),
            new Color32(135, 135, 175, 255),
            new Color32(135, 135, 215, 255),
            new Color32(135, 135, 255, 255),
            new Color32(135, 175, 000, 255),
            new Color32(135, 175, 095, 255),
            new Color32(135, 175, 135, 255),
            new Color32(135, 175, 175, 255),
            new Color32(135, 175, 215, 255),
            new Color32(135, 175, 255, 255),
            new Color32(135, 215, 000, 255),
            new Color32(135, 215, 095, 255),
            new Color32(135, 215, 135, 255),
            new Color32(135, 215, 175, 255),
            new Color32(135, 215, 215, 255),
            new Color32(135, 215, 255, 255),
            new Color32(135, 255, 000, 255),
            new Color32(135, 255, 095, 255),
            new Color32(135, 255, 135, 255),
            new Color32(135, 255, 175, 255),
            new Color32(135, 255, 215, 255),
            new Color32(135, 255, 255, 255),
            new Color32(175, 000, 000, 255),
            new Color32(175, 000, 095, 255),
            new Color32(175, 000, 135, 255),
            new Color32(175, 000, 175, 255),
            new Color32(175, 000, 215, 255),
            new Color32(175, 000, 255, 255),
            new Color32(175, 095, 000, 255),
            new Color32(175, 095, 095, 255),
            new Color32(175, 095, 135, 255),
            new Color32(175, 095, 175, 255),
            new Color32(175, 095, 215, 255),
            new Color32(175, 095, 255, 255),
            new Color32(175, 135, 000, 255),
            new Color32(175, 135, 095, 255),
            new Color32(175, 135, 135, 255),
            new Color32(175, 135, 175, 255),
            new Color32(175, 135, 215, 255),
            new Color32(175, 135, 255, 255),
            new Color32(175, 175, 000, 255),
            new Color32(175, 175, 095, 255),
            new Color32(175, 175, 135, 255),
            new Color32(175, 175, 175, 255),
            new Color32(175, 175, 215, 255),
            new Color32(175, 175, 255, 255),
            new Color32(175, 215, 000, 255),
            new Color32(175, 215, 095, 255),
            new Color32(175, 215, 135, 255),
            new Color32(175, 215, 175, 255),
            new Color32(175, 215, 215, 255),
            new Color32(175, 215, 255, 255),
            new Color32(175, 255, 000, 255),
            new Color32(175, 255, 095, 255),
            new Color32(175, 255, 135, 255),
            new Color32(175, 255, 175, 255),
            new Color32(175, 255, 215, 255),
            new Color32(175, 255, 255, 255),
            new Color32(215, 000, 000, 255),
            new Color32(215, 000, 095, 255),
            new Color32(215, 000, 135, 255),
            new Color32(215, 000, 175, 255),
            new Color32(215, 000, 215, 255),
            new Color32(215, 000, 255, 255),
            new Color32(215, 095, 000, 255),
            new Color32(215, 095, 095, 255),
            new Color32(215, 095, 135, 255),
            new Color32(215, 095, 175, 255),
            new Color32(215, 095, 215, 255),
            new Color32(215, 095, 255, 255),
            new Color32(215, 135, 000, 255),
            new Color32(215, 135, 095, 255),
            new Color32(215, 135, 135, 255),
            new Color32(215, 135, 175, 255),
            new Color32(215, 135, 215, 255),
            new Color32(215, 135, 255, 255),
            new Color32(215, 175, 000, 255),
            new Color32(215, 175, 095, 255),
            new Color32(215, 175, 135, 255),
            new Color32(215, 175, 175, 255),
            new Color32(215, 175, 215, 255),
            new Color32(215, 175, 255, 255),
            new Color32(215, 215, 000, 255),
            new Color32(215, 215, 095, 255),
            new Color32(215, 215, 135, 255),
            new Color32(215, 215, 175, 255),
            new Color32(215, 215, 215, 255),
            new Color32(215, 215, 255, 255),
            new Color32(215, 255, 000, 255),
            new Color32(215, 255, 095, 255),
            new Color32(215, 255, 135, 255),
            new Color32(215, 255, 175, 255),
            new Color32(215, 255, 215, 255),
            new Color32(215, 255, 255, 255),
            new Color32(255, 000, 000, 255),
            new Color32(255, 000, 095, 255),
            new Color32(255, 000, 135, 255),
            new Color32(255, 000, 175, 255),
            new Color32(255, 000, 215, 255),
            new Color32(255, 000, 255, 255),
            new Color32(255, 095, 000, 255),
            new Color32(255, 095, 095, 255),
            new Color32(255, 095, 135, 255),
            new Color32(255, 095, 175, 255),
            new Color32(255, 095, 215, 255),
            new Color32(255, 095, 255, 255),
            new Color32(255, 135, 000, 255),
            new Color32(255, 135, 095, 255),
            new Color32(255, 135, 135, 255),
            new Color32(255, 135, 175, 255),
            new Color32(255, 135, 215, 255),
            new Color32(255, 135, 255, 255),
            new Color32(255, 175, 000, 255),
            new Color32(255, 175, 095, 255),
            new Color32(255, 175, 135, 255),
            new Color32(255, 175, 175, 255),
            new Color32(255, 175, 215, 255),
            new Color32(255, 175, 255, 255),
            new Color32(255, 215, 000, 255),
            new Color32(255, 215, 095, 255),
            new Color32(255, 215, 135, 255),
            new Color32(255, 215, 175, 255),
            new Color32(255, 215, 215, 255),
            new Color32(255, 215, 255, 255),
            new Color32(255, 255, 000, 255),
            new Color32(255, 255, 095, 255),
            new Color32(255, 255, 135, 255),
            new Color32(255, 255, 175, 255),
            new Color32(255, 255, 215, 255),
            new Color32(255, 255, 255, 255),
            new Color32(008, 008, 008, 255),
            new Color32(018, 018, 018, 255),
            new Color32(028, 028, 028, 255),
            new Color32(038, 038, 038, 255),
            new Color32(048, 048, 048, 255),
            new Color32(058, 058, 058, 255),
            new Color32(068, 068, 068, 255),
            new Color32(078, 078, 078, 255),
            new Color32(088, 088, 088, 255),
            new Color32(098, 098, 098, 255),
            new Color32(108, 108, 108, 255),
            new Color32(118, 118, 118, 255),
            new Color32(128, 128, 128, 255),
            new Color32(138, 138, 138, 255),
            new Color32(148, 148, 148, 255),
            new Color32(158, 158, 158, 255),
            new Color32(168, 168, 168, 255),
            new Color32(178, 178, 178, 255),
            new Color32(188, 188, 188, 255),
            new Color32(198, 198, 198, 255),
            new Color32(208, 208, 208, 255),
            new Color32(218, 218, 218, 255),
            new Color32(228, 228, 228, 255),
            new Color32(238, 238, 238, 255)
};

            // Patches are a fixed 64 pixels square, so a 1024 canvas gives 16 patches per side.
            renderPatchSubdivisions = resolution / 64;
			patchResolution = 64;
			// Copied so that SetVector in BlitTexturePatch changes only this component's material,
			// not the shared asset.
			copyPatchMaterialInstance = new Material(copyPatchMaterial);
			messageIdSendQueue = new Queue<byte>();
			messagesToSendById = new Dictionary<byte, UncompressedPatchNetworkMessage>();

			messageIdProcessQueue = new Queue<byte>();
			messagesToProcessById = new Dictionary<byte, UncompressedPatchNetworkMessage>();

			// Lets Photon serialize the message type under custom type code 77. This runs in Start
			// on every client, so senders and receivers agree on the code.
			PhotonPeer.RegisterType(typeof(UncompressedPatchNetworkMessage), 77, UncompressedPatchNetworkMessage.Serialize, UncompressedPatchNetworkMessage.Deserialize);

            canvasData = new byte[resolution * resolution];
			colorData = new Color32[resolution * resolution];

			raycastHits = new RaycastHit[MAX_RAYCAST_HITS];

            // Fills the full-canvas colour array with colors[0]. It must follow the palette
            // assignment and the array allocations above.
            ResetData(0);

			// Renderer.material gives this renderer its own material instance, so setting _MainTex
			// below affects only this target.
			canvasMaterial = targetRenderer.material;

			// Render Patches
			if (useRenderPatches)
			{
				int patchResolutionSq = patchResolution * patchResolution;
                int patchCount = renderPatchSubdivisions * renderPatchSubdivisions;

                if (patchResolution != 64)
                {
                    throw new NotSupportedException("PatchResolution does not match correct value - please tweak settings until that is correct");
                }

				patchCanvasData = new byte[patchCount][];
				patchColorData = new Color32[patchCount][];

				canvasTexture = new RenderTexture(resolution, resolution, 0, RenderTextureFormat.ARGB32);
				patchTextures = new Texture2D[patchCount];

				for (int i = 0; i < patchCount; i++)
				{
					// Patch textures are RGB24, so the alpha of the palette colours is dropped.
					patchTextures[i] = new Texture2D(patchResolution, patchResolution, TextureFormat.RGB24, false, false);
				}

				for (int i = 0; i < patchCount; i++)
				{
					patchCanvasData[i] = new byte[patchResolutionSq];
					patchColorData[i] = new Color32[patchResolutionSq];

					// Seeds each patch with a solid palette colour picked by its index, so patch
					// 18 gets colors[18] and the patch grid is visible before any painting. The
					// seeded patches are not flagged, so they are never sent.
					byte colorIndex = (byte)(i % colors.Length);
					Color32 color = colors[colorIndex];

					for (int j = 0; j < patchResolutionSq; j++)
					{
						patchCanvasData[i][j] = colorIndex;
						patchColorData[i][j] = color;
					}

					patchTextures[i].SetPixels32(patchColorData[i]);
					patchTextures[i].Apply(false, false);

					// Drawn into canvasTexture right away, so the render target starts with every
					// patch filled.
					BlitTexturePatch(i);
				}

				canvasMaterial.SetTexture("_MainTex", canvasTexture);

				// A new bool[] starts all false, and ResetDirtyPatches then clears the draw flags
				// again.
				dirtyPatchesDraw = new bool[patchCount];
                dirtyPatchesSend = new bool[patchCount];
				ResetDirtyPatches();
			}
			else
			{
				// Non-patch mode uses one full-size texture, which FixedUpdate fills from
				// colorData.
				texture = new Texture2D(resolution, resolution, TextureFormat.RGB24, false, false);
				texture.Apply(false, false);

				canvasMaterial.SetTexture("_MainTex", texture);
            }

			brushMaterial = paintBrushTipRenderer.material;
			// Must come after the brushMaterial assignment, because SetBrushColor writes to that
			// material.
			SetBrushColor(colorIndex);
		}

		private void Update()
		{
			if (!IsPaintingClient)
			{
				return;
			}

			// The index wraps in both directions. With 256 colours, 255 + 1 gives 0, and 0 - 1 +
			// 256 gives 255. Adding colors.Length keeps the left operand non-negative before the
			// %.
			if (Input.GetKeyDown(KeyCode.UpArrow))
			{
				SetBrushColor((byte)((colorIndex + 1 + colors.Length) % colors.Length));
			}
			else if (Input.GetKeyDown(KeyCode.DownArrow))
			{
				SetBrushColor((byte)((colorIndex - 1 + colors.Length) % colors.Length));
			}
        }

		private void FixedUpdate()
		{
			if (!IsPaintingClient)
			{
				return;
			}

			// The rays are laid out in the brush's local right/up plane, and all of them travel
			// along its forward axis.
			Vector3 up = paintBrush.up;
			Vector3 right = paintBrush.right;
			Vector3 forward = paintBrush.forward;
			Vector3 basePos = paintBrush.position;

			Debug.DrawLine(basePos - forward * rayDepthOffset, basePos + forward * (rayDistance + rayDepthOffset), Color.white);

			// The central ray anchors the stroke. On a miss, FixedUpdate returns before the
			// queueing, the local redraw and the fixedframeCount increment, so pending flagged
			// patches wait until the brush hits again.
			if (Physics.RaycastNonAlloc(new Ray(basePos, forward), raycastHits, rayDistance, targetMask.value) == 0)
			{
				return;
			}

			// Copied out before the spread casts overwrite raycastHits.
			Vector3 hitPoint = raycastHits[0].point;

			// This local shadows the colorData field, which is why the full-canvas writes below go
			// through this.colorData.
			Color32 colorData = colors[colorIndex];

			// Circular spread
			float combinedSpread = rayCastSpread * spread;
			// Squared so it can be compared with SqrMagnitude. With rayCastSpread 5 and spread
			// 0.03, the limit is 0.15 units, or 0.0225 squared.
			float rangeOfPaint = combinedSpread * combinedSpread;
			for (int spreadX = -rayCastSpread; spreadX <= rayCastSpread; spreadX++)
			{
				Vector3 lateralSpreadOffset = spreadX * spread * right;

				for (int spreadY = -rayCastSpread; spreadY <= rayCastSpread; spreadY++)
				{
					// Keeps the ray grid round. With rayCastSpread 5, offset (3, 3) passes because
					// 18 < 25, but (3, 4) is dropped because 25 is not < 25.
					if (!IsPointXYInCircle(spreadX, spreadY, 0, 0, rayCastSpread))
					{
						continue;
					}

					Vector3 horizontalSpreadOffset = spreadY * spread * up;

					if (Physics.RaycastNonAlloc(new Ray(basePos + lateralSpreadOffset + horizontalSpreadOffset, forward), raycastHits, rayDistance, targetMask.value) == 0)
					{
						continue;
					}

					RaycastHit actualSpreadHit = raycastHits[0];

					// Spread hits farther than combinedSpread from the central hit are ignored,
					// such as rays that slip past an edge and land on a farther surface.
					if (Vector3.SqrMagnitude(actualSpreadHit.point - hitPoint) > rangeOfPaint)
					{
						continue;
					}

					// RaycastHit.textureCoord comes from the hit mesh's UVs, which Unity provides
					// only for MeshCollider hits. UV (0.5, 0.25) on a 1024 canvas gives pixel
					// (512, 256). A UV of exactly 1 gives 1024, which the bounds check below
					// skips.
					Vector2 textureCoord = actualSpreadHit.textureCoord;
					int pixelX = (int)(textureCoord.x * resolution);
					int pixelY = (int)(textureCoord.y * resolution);

					// Process square painting around target pixel
					for (int pixelSpreadY = -pixelFillSpread; pixelSpreadY <= pixelFillSpread; pixelSpreadY++)
					{
						for (int pixelSpreadX = -pixelFillSpread; pixelSpreadX <= pixelFillSpread; pixelSpreadX++)
						{
							// Ignore points outside of circular range
							if (pixelFillCircle && !IsPointXYInCircle(pixelSpreadX, pixelSpreadY, 0, 0, pixelFillSpread))
							{
								continue;
							}

							// Obtain target data index
							int targetX = pixelX + pixelSpreadX;
							int targetY = pixelY + pixelSpreadY;

							// Fill pixels past the canvas's edge are skipped, so they neither leave
							// the array nor wrap into the next row.
							if (targetX < 0 || targetY < 0 || targetX >= resolution || targetY >= resolution)
							{
								continue;
							}

							// Row-major index into the full-canvas arrays, so pixel (10, 2) on a
							// 1024 canvas is index 2058.
							int targetIndex = targetY * resolution + targetX;
							canvasData[targetIndex] = colorIndex;
							this.colorData[targetIndex] = colors[colorIndex];

							if (!useRenderPatches)
							{
								continue;
							}

							// Pixel (130, 70) lies in patch column 2, row 1, so with 16 patches
							// per side it is patch 18.
							int patchIndex = GetPatchIndexWithCanvasXY(targetX, targetY);

							// -1 indicates patch is out of range
							if (patchIndex == -1)
							{
								continue;
							}

							// Position inside the patch: (130, 70) becomes (2, 6), which is index
							// 6 * 64 + 2 = 386.
							int pixelXPatch = targetX % patchResolution;
							int pixelYPatch = targetY % patchResolution;
							int patchDataIndex = pixelYPatch * patchResolution + pixelXPatch;

							// Flags are raised only when the stored index changes, so holding the
							// brush over pixels already painted causes no re-upload or resend. The
							// |= keeps a flag that earlier pixels set this frame.
							bool colorIndexChanged = patchCanvasData[patchIndex][patchDataIndex] != colorIndex;

							patchCanvasData[patchIndex][patchDataIndex] = colorIndex;
							patchColorData[patchIndex][patchDataIndex] = colorData;

							dirtyPatchesDraw[patchIndex] |= colorIndexChanged;
							dirtyPatchesSend[patchIndex] |= colorIndexChanged;
						}
					}
				}
            }

			if (useRenderPatches)
			{
				float time = Time.fixedTime;
				// Limits queueing to once per queueUpdateRate seconds. Between scans, send flags
				// build up.
				if (time > nextQueueUpdateRate)
				{
					for (int i = 0; i < dirtyPatchesSend.Length; i++)
					{
						if (!dirtyPatchesSend[i])
						{
							continue;
						}

						byte patchId = (byte)i;
                        UncompressedPatchNetworkMessage message = new UncompressedPatchNetworkMessage() { patchId = patchId, colorIndices = patchCanvasData[i]};

                        // Only ids that are not already pending are enqueued. A pending id keeps
                        // its place in the queue and just has its entry replaced.
                        if (!messagesToSendById.ContainsKey(patchId))
						{
							messageIdSendQueue.Enqueue(patchId);
						}

						messagesToSendById[patchId] = message;

						dirtyPatchesSend[i] = false;
                    }

					nextQueueUpdateRate = time + queueUpdateRate;
                }
            }

			// Local application apply to avoid 30hz visual update frequency
			if (fixedframeCount % localUpdateRenderPatchesFrameInterval == 0)
			{
				if (useRenderPatches)
				{
					for (int i = 0; i < dirtyPatchesDraw.Length; i++)
					{
						if (dirtyPatchesDraw[i])
						{
							ApplyPatchDataAndBlit(i);

							dirtyPatchesDraw[i] = false;
						}
					}
				}
				else
				{
					// Uploads the whole resolution × resolution array each time, whether or not
					// anything changed.
					texture.SetPixels32(this.colorData);
					texture.Apply(false, false);
				}
			}

			fixedframeCount++;
		}

		/// <summary>
		/// Shared by the local redraw and by received patches. It pushes a patch's colours to its
		/// small texture, then copies that texture into the canvas.
		/// </summary>
		private void ApplyPatchDataAndBlit(int i)
		{
			patchTextures[i].SetPixels32(patchColorData[i]);
			patchTextures[i].Apply(false, false);

			BlitTexturePatch(i);
		}

		private void BlitTexturePatch(int patchIndex)
		{
			// The patch's row and column are converted to a normalized offset. For example, patch
			// 17 with 16 subdivisions gives patchX = 1, patchY = 1, offset (0.0625, 0.0625) and size
			// 0.0625.
			int patchX = patchIndex % renderPatchSubdivisions;
			int patchY = patchIndex / renderPatchSubdivisions;
			float widthHeightRatio = 1f / renderPatchSubdivisions;
			Vector2 patchSizeNormalized = Vector2.one * widthHeightRatio;
			Vector2 patchOffsetNormalized = new Vector2(patchX * widthHeightRatio, patchY * widthHeightRatio);

			// _AreaParams => xy:OFFSET, zw:SIZE
			copyPatchMaterialInstance.SetVector("_AreaParams", new Vector4(patchOffsetNormalized.x, patchOffsetNormalized.y, patchSizeNormalized.x, patchSizeNormalized.y));

			// Draws the whole patch texture through the copy material into canvasTexture. The area
			// vector set above is the only per-patch input given to that material.
			Graphics.Blit(patchTextures[patchIndex], canvasTexture, copyPatchMaterialInstance);
		}

		private int GetPatchIndexWithCanvasXY(int canvasX, int canvasY)
		{
			// Coordinates outside the canvas return -1 so callers can skip them.
			if (canvasX < 0 || canvasY < 0 || canvasX >= resolution || canvasY >= resolution)
			{
				// Setting out of range pixel, ignore
				return -1;
			}

			// Integer division by 64 gives the patch column and row.
			int patchX = canvasX / patchResolution;
			int patchY = canvasY / patchResolution;
			return GetPatchIndexWithPatchXY(patchX, patchY);
		}

		private int GetPatchIndexWithPatchXY(int patchX, int patchY)
		{
			return patchY * renderPatchSubdivisions + patchX;
		}

		/// <summary>
		/// Inverse of GetPatchIndexWithPatchXY, so index 18 with 16 patches per side gives (2, 1).
		/// </summary>
		private void GetPatchXYWithPatchIndex(int index, out int x, out int y)
		{
			x = index % renderPatchSubdivisions;
			y = index / renderPatchSubdivisions;
		}

		/// <summary>
		/// Sets every pixel of the full-canvas colour array to colors[colorIndex]. The parameter
		/// shadows the brush's colorIndex field.
		/// </summary>
		private void ResetData(int colorIndex)
		{
			Color32 color = colors[colorIndex];
			for (int i = 0; i < canvasData.Length; i++)
			{
				canvasData[i] = (byte)i;
				this.colorData[i] = color;
			}
		}

		/// <summary>
		/// Clears only the draw flags and leaves the send flags as they are.
		/// </summary>
		private void ResetDirtyPatches()
		{
			for (int i = 0; i < dirtyPatchesDraw.Length; i++)
			{
				dirtyPatchesDraw[i] = false;
			}
		}

		/// <summary>
		/// The comparison is strict, so points exactly on the radius count as outside. With radius
		/// 0 nothing passes, so rayCastSpread 0 casts no spread rays, and pixelFillCircle with
		/// pixelFillSpread 0 fills nothing.
		/// </summary>
		private bool IsPointXYInCircle(int pointX, int pointY, int centerX, int centerY, int radius)
		{
			Vector2 center = new Vector2(centerX, centerY);
			Vector2 point = new Vector2(pointX, pointY);
			float radiusSq = radius * radius;
			return Vector2.SqrMagnitude(center - point) < radiusSq;
		}

		/// <summary>
		/// Stores the index used for painting and tints the brush tip material to match. Callers
		/// keep the index within colors.
		/// </summary>
		private void SetBrushColor(byte colorIndex)
		{
			this.colorIndex = colorIndex;
			brushMaterial.color = colors[colorIndex];
		}

		/// <summary>
		/// Editor-only view of the central ray, drawn while the object is selected.
		/// </summary>
		void OnDrawGizmosSelected()
		{
			if (paintBrush)
			{
				Vector3 basePos = paintBrush.position;
				Vector3 forward = paintBrush.forward;
				Gizmos.DrawLine(basePos - forward * rayDepthOffset, basePos + forward * (rayDistance + rayDepthOffset));
			}
		}

		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo photonMessageInfo)
		{
			// On every call the writing side sends a bool flag, followed by the message when a
			// patch is due. The reading side must read them in that same order.
			if (stream.IsWriting)
			{
				float time = Time.fixedTime;
				// At most one patch is sent per sendRate seconds, in queue order. With sendRate
				// 0.5, ten queued patches take about five seconds to drain.
				if (messageIdSendQueue.Count > 0 && time > nextSendTime)
				{
					stream.SendNext(true);

					nextSendTime = time + sendRate;

					byte patchId = messageIdSendQueue.Dequeue();
					stream.SendNext(messagesToSendById[patchId]);
					// Removing the entry lets the next repaint of this patch enqueue its id again.
					messagesToSendById.Remove(patchId);
				}
				else
				{
					stream.SendNext(false);
				}
			}
			else
			{
				if ((bool)stream.ReceiveNext())
				{
					UncompressedPatchNetworkMessage message = (UncompressedPatchNetworkMessage)stream.ReceiveNext();
					// Received patches are drawn at once and set no flags, so a receiver never
					// queues them for sending.
					ProcessAndApplyPatch(message.patchId, message.colorIndices);
				}
			}
		}

		/// <summary>
		/// Checks everything before changing any state. Patch mode must be on so the arrays exist,
		/// the id must name a patch, the data must fit a 64 × 64 patch and every index must exist
		/// in the palette. Any failure drops the whole message.
		/// </summary>
		private void ProcessAndApplyPatch(byte patchId, byte[] patchColorIndices)
		{
			if (patchCanvasData == null || patchColorData == null || patchColorIndices == null)
			{
				return;
			}

			if (patchId >= patchCanvasData.Length || patchId >= patchColorData.Length)
			{
				return;
			}

			if (patchColorIndices.Length > patchCanvasData[patchId].Length || patchColorIndices.Length > patchColorData[patchId].Length)
			{
				return;
			}

			for (int i = 0; i < patchColorIndices.Length; i++)
			{
				if (patchColorIndices[i] >= colors.Length)
				{
					return;
				}
			}

			// A shorter array overwrites only the leading pixels of the patch, row by row, and the
			// rest keep their previous values.
			Array.Copy(patchColorIndices, patchCanvasData[patchId], patchColorIndices.Length);

			Color32[] patchColor32s = patchColorData[patchId];
			// Colours are rebuilt from the local palette, which is why both sides must share the
			// same palette order.
			for (int i = 0; i < patchColorIndices.Length; i++)
			{
				patchColor32s[i] = colors[patchColorIndices[i]];
			}

			ApplyPatchDataAndBlit(patchId);
		}
	}
}
