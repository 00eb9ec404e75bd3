/*
 * Adds a screen-space outline to a board piece by appending a fill material to the renderers of
 * its tagged parts and animating that material's outline width while the piece is hovered.
 * Assembly runs one frame after OnAssembled or RunAssembleOutline. It resets the mode to the
 * default, fetches fill materials for OutlineColor from the performance controls, gathers
 * renderers, appends one fill material to each, and writes smoothed normals into UV channel 3 of
 * the gathered meshes. Hover or the lock swaps the default fill for the animated fill, whose width
 * a ping-pong LeanTween rewrites on each update. Subclasses pick the tags and set colour or flags
 * before calling the base ProcessAssemblingOutline, and InjectContext must run first because
 * settings and performanceControl are read throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.NonVR.CameraControl;
using Prototyping;
using UnityEngine;
using UnityEngine.Rendering;

namespace Boardgame.NonVR.Effects
{
    /**
     * Create a mesh outline (Screen-Space outline).
     **/
    [DisallowMultipleComponent]
    public abstract class BasePieceOutline : MonoBehaviour, IBoardPieceComponent
    {
        /// <summary>
        /// OutlineColor is read when fill materials are loaded and on every property update, so
        /// subclasses set it before calling the base ProcessAssemblingOutline; OutlineMode and
        /// OutlineWidth track the last mode and width chosen.
        /// </summary>
        [SerializeField] protected NonVROutlineMode OutlineMode;
        [SerializeField] protected Color    OutlineColor;
        [SerializeField] protected float    OutlineWidth;

        /// <summary>
        /// When false, hover changes are ignored, though LockHoverEffectEnabled can still start the
        /// animation.
        /// </summary>
        public bool allowHoverEffect = true;
        /// <summary>
        /// Starts true so the first IsHovering = false, in AssignMaterials or OnDisable, passes the
        /// setter's change check and, when hover effects are allowed, resets width and mode to the
        /// defaults.
        /// </summary>
        private bool isHovering      = true;
      
        protected bool isAssembled;
        /// <summary>
        /// When true, the renderer on this GameObject is outlined in addition to the tagged child
        /// parts.
        /// </summary>
        protected bool lookForRendererOnThisObject;

        // DEPENDENCIES
        protected int pieceId;
        protected PlayerId playerId;

        protected GameContext gameContext;
        protected NonVREffectsSettings settings;
        /// <summary>
        /// Ids of running LeanTween animations, cancelled together when the animation stops or the
        /// component is destroyed.
        /// </summary>
        private readonly List<int> leanTweenIds = new List<int>();

        /// <summary>
        /// Set on quit so OnDestroy skips editing renderers and releasing materials during
        /// shutdown.
        /// </summary>
        private bool isAppQuitting;
        /// <summary>
        /// Keeps AssignMaterials and RemoveMaterials from running twice in a row;
        /// UpdateOutlineAfterSkinSwap clears it to force a reassignment.
        /// </summary>
        private bool materialsAssigned;
        private bool lockAnimationEffectEnabled;
        /// <summary>
        /// True from StartOutlineAnimation until CancelOutlineAnimation; decides which fill
        /// material AssignMaterials appends.
        /// </summary>
        private bool animationRunning;
        
        /// <summary>
        /// Replaced in LoadMaterials by the materials the performance controls return for
        /// OutlineColor.
        /// </summary>
        [SerializeField] private Material defaultFillMat;
        [SerializeField] private Material animFillMat;

        private PerformanceControlsSystem performanceControl;

        private readonly List<MeshFilter> meshFilters = new List<MeshFilter>();
        private readonly HashSet<Renderer> renderers = new HashSet<Renderer>();
        private readonly List<SkinnedMeshRenderer> skinnedMeshRenderers = new List<SkinnedMeshRenderer>();
        private readonly List<MaterialsSet> materialsSets = new List<MaterialsSet>();
        
        /// <summary>
        /// Wrapper so each baked normal list can sit inside a serialized list, since Unity does not
        /// serialize nested lists directly.
        /// </summary>
        [Serializable]
        private class ListVector3
        {
            public List<Vector3> data;
        }
        
        /// <summary>
        /// Parallel lists: bakeValues[i] holds the smoothed normals baked for mesh bakeKeys[i],
        /// filled by Bake and looked up by LoadSmoothNormals before it computes normals at runtime.
        /// </summary>
        [SerializeField][HideInInspector]
        private List<Mesh>   bakeKeys   = new List<Mesh>();
        [SerializeField][HideInInspector] 
        private List<ListVector3> bakeValues = new List<ListVector3>();
        
        /// <summary>
        /// Shared by every outline instance, so a shared mesh gets its UV channel written at most
        /// once; a mesh filter's mesh is added before the readability check and is warned about
        /// once, while an unreadable skinned mesh is checked first and is warned about on each
        /// load.
        /// </summary>
        private static HashSet<Mesh> registeredMeshes = new HashSet<Mesh>();

        private const string stencilProperty = "_StencilID";

        public struct MaterialsSet
        {
            public Renderer renderer;
        }
        
        /// <summary>
        /// Tags of the child parts to outline; for AttackAnimator every renderer beneath the tagged
        /// object is taken, for other tags only the renderer on the tagged object.
        /// </summary>
        protected abstract HashSet<BoardPieceTag.Tags> GetOutlineElementsTags();

        public bool precomputeOutline;

        public void InjectContext()
        {
            var gContext = StartupSingleInstanceBehaviour<DesktopCameraBehaviorSystem>.Instance.GameContext;
            InjectContext(gContext);
        }

        /// <summary>
        /// Must run before assembly, since settings and performanceControl are dereferenced by
        /// assembly, hover handling and RemoveMaterials.
        /// </summary>
        public void InjectContext(GameContext gameContext)
        {
            this.gameContext = gameContext;
            settings = gameContext.nonVr.settings.effects;
            performanceControl = gameContext.nonVr.performanceControls;
        }

        private void OnApplicationQuit()
        {
            isAppQuitting = true;
        }
        
        protected virtual void OnDestroy()
        {
            // Tweens are cancelled first so their update callbacks stop writing to animFillMat.
            for (var i = 0; i < leanTweenIds.Count; i++)
            {
                LeanTween.cancel(leanTweenIds[i]);
            }
            leanTweenIds.Clear();

            // Fill materials are stripped and animFillMat released only when assembly finished and
            // the app is not quitting.
            if (isAssembled && !isAppQuitting)
            {
                RemoveMaterials();
            }
        }

        private void OnDisable()
        {
            // Leaving the hover state stops a hover animation unless the lock holds it.
            IsHovering = false;
        }

        public void OnAssembled(BoardPieceContext context)
        {
            // The ids are stored before assembly because subclasses read pieceId when choosing a
            // colour.
            pieceId = context.pieceId;
            playerId = context.playerId;

            RunAssembleOutline();
        }
        
        public void RunAssembleOutline()
        {
            // isAssembled is only set after the coroutine's one-frame wait, so each call made
            // within that frame starts its own coroutine.
            if (!isAssembled)
            {
                StartCoroutine(AssembleOutline());
            }
        }

        private System.Collections.IEnumerator AssembleOutline()
        {
            // makes sure the gameObject has finished spawning
            yield return null;
            
            ProcessAssemblingOutline();
        }

        /// <summary>
        /// Needs isAssembled; gathers renderers, records them in materialsSets, resets hover, then
        /// appends one fill material per renderer.
        /// </summary>
        private void AssignMaterials()
        {
            if (!isAssembled || materialsAssigned) return;
            materialsAssigned = true;
            
            LookForRenderers();

            materialsSets.Clear();
            foreach (var renderer in renderers)
            {
                var materialsSet = new MaterialsSet {renderer = renderer};
                materialsSets.Add(materialsSet);
            }
            
            IsHovering = false;

            // Appends animFillMat when an animation is still running, as when the lock held it
            // through the hover reset above, otherwise defaultFillMat.
            UpdateMaterialsSet(animationRunning);
        }

        /// <summary>
        /// Undoes AssignMaterials: strips both fill materials from every live renderer and hands
        /// animFillMat back to the performance controls.
        /// </summary>
        private void RemoveMaterials()
        {
            if (!isAssembled || !materialsAssigned) return;
            materialsAssigned = false;

            foreach (var renderer in renderers)
            {
                if (renderer == null || renderer.sharedMaterials == null) continue;
                
                var materials = renderer.sharedMaterials.ToList();
                RemoveOutlineMaterialsFromList(materials);
                
                renderer.materials = materials.ToArray();
            }

            performanceControl.ReleaseMaterialInternal(animFillMat);
        }
        
        /// <summary>
        /// Order matters: the mode is reset to the default, fill materials are fetched for the
        /// current OutlineColor, then FinishAssembling applies them.
        /// </summary>
        protected virtual void ProcessAssemblingOutline()
        {
            OutlineMode = settings.outlines.defaultOutlineMode;

            LoadMaterials();
            FinishAssembling();
        }
        
        private void LookForRenderers()
        {
            // All three collections are rebuilt from scratch, which lets a skin swap pick up new
            // renderers.
            renderers.Clear();
            meshFilters.Clear();
            skinnedMeshRenderers.Clear();
            
            if (lookForRendererOnThisObject)
                AddRenderer(GetComponent<Renderer>());
            
            var piecePartsTags = GetComponentsInChildren<BoardPieceTag>(true);
            var outlineElementsTags = GetOutlineElementsTags();

            // Renderers showing the ghost material are left out of the outline.
            var ghostMaterial = gameContext.commonRegistry.pieceGhostMaterial;
            
            foreach (var partTag in piecePartsTags)
            {
                if(!outlineElementsTags.Contains(partTag.tag)) continue;
                
                if (partTag.tag == BoardPieceTag.Tags.AttackAnimator)
                {
                    var attackAnimatorRenderers = partTag.GetComponentsInChildren<Renderer>(true);
                    
                    foreach (var rend in attackAnimatorRenderers)
                    {
                        if (rend.sharedMaterial != ghostMaterial)
                        {
                            AddRenderer(rend);
                        }
                    }
                }
                else
                {
                    var rend = partTag.GetComponent<Renderer>();
                    if (rend != null && rend.sharedMaterial != ghostMaterial)
                    {
                        AddRenderer(rend);
                    }
                }
            }

            // A renderer with a MeshFilter holding a mesh goes to meshFilters; otherwise a skinned
            // renderer with a mesh goes to skinnedMeshRenderers; any other renderer still gets a
            // fill material but no UV data.
            foreach (var piecePartRenderer in renderers)
            {
                var partMeshFilter = piecePartRenderer.GetComponent<MeshFilter>();
                if (partMeshFilter != null && partMeshFilter.sharedMesh != null)
                {
                    meshFilters.Add(partMeshFilter);
                    
                    continue;
                }

                var skinnedRenderer = piecePartRenderer as SkinnedMeshRenderer;
                if (skinnedRenderer != null && skinnedRenderer.sharedMesh != null)
                {
                    skinnedMeshRenderers.Add(skinnedRenderer);
                }
            }
        }

        private void AddRenderer(Renderer rend)
        {
            if (rend != null)
            {
                renderers.Add(rend);
            }
        }

        private void RemoveOutlineMaterialsFromList(List<Material> materials)
        {
            // List.Remove drops only the first match of each material.
            materials.Remove(defaultFillMat);
            materials.Remove(animFillMat);
        }

        private void LoadMaterials()
        {
            defaultFillMat = performanceControl.GetDefaultOutlineFillMaterial(OutlineColor);
            animFillMat = performanceControl.GetAnimatedOutlineFillMaterial(OutlineColor);
        }

        public void UpdateOutlineAfterSkinSwap()
        {
            // Clearing the flag lets FinishAssembling run AssignMaterials again over the renderers
            // of the new skin.
            if (isAssembled && materialsAssigned)
            {
                materialsAssigned = false;
                FinishAssembling();
            }
        }

        protected virtual void FinishAssembling()
        {
            // Set first because AssignMaterials and UpdateMaterialProperties return early while it
            // is false.
            isAssembled = true;

            AssignMaterials();

            LoadSmoothNormals();
            UpdateMaterialProperties(defaultFillMat, settings.outlines.defaultOutlineMode, settings.outlines.defaultOutlineWidth);
        }

        /// <summary>
        /// Bakes smoothed normals once per distinct shared mesh in meshFilters, appending each
        /// result to bakeKeys and bakeValues.
        /// </summary>
        private void Bake()
        {
            var bakedMeshes = new HashSet<Mesh>();

            for (var i = 0; i < meshFilters.Count; i++)
            {
                if (!bakedMeshes.Add(meshFilters[i].sharedMesh)) continue;
                
                var smoothedNormals = SmoothNormals(meshFilters[i].sharedMesh);

                bakeKeys.Add(meshFilters[i].sharedMesh);
                bakeValues.Add(new ListVector3{data = smoothedNormals});
            }
        }

        private void LoadSmoothNormals()
        {
            for (var i = 0; i < meshFilters.Count; i++)
            {
                if (!registeredMeshes.Add(meshFilters[i].sharedMesh)) continue;

                if (!meshFilters[i].sharedMesh.isReadable)
                {
                    LogWarning("Can't smooth the normals for the mesh: " + meshFilters[i].sharedMesh.name);
                    continue;
                }

                var index = bakeKeys.IndexOf(meshFilters[i].sharedMesh);
                
                // A baked entry is used when present; otherwise the normals are smoothed now.
                var smoothedNormals = index >= 0 ? bakeValues[index].data : SmoothNormals(meshFilters[i].sharedMesh);
                // Channel index 3 is the fourth UV set, the one exposed as uv4.
                meshFilters[i].sharedMesh.SetUVs(3, smoothedNormals);
            }

            for (var i = 0; i < skinnedMeshRenderers.Count; i++)
            {
                if (!skinnedMeshRenderers[i].sharedMesh.isReadable)
                {
                    LogWarning("Can't smooth the normals for the skinned mesh: " + skinnedMeshRenderers[i].sharedMesh.name);
                    continue;
                }
                
                if (!registeredMeshes.Add(skinnedMeshRenderers[i].sharedMesh)) continue;

                // Skinned meshes get a zeroed uv4 with one entry per vertex instead of smoothed
                // normals.
                skinnedMeshRenderers[i].sharedMesh.uv4 = new Vector2[skinnedMeshRenderers[i].sharedMesh.vertexCount];
            }
        }

        /// <summary>
        /// Vertices at the same position, grouped by Vector3 equality, share the normalised sum of
        /// their normals, while a lone vertex keeps its own; for example two coincident vertices
        /// with normals (1,0,0) and (0,1,0) sum to (1,1,0) and both become about (0.707,0.707,0).
        /// </summary>
        private List<Vector3> SmoothNormals(Mesh mesh)
        {
            var groups = mesh.vertices.Select((vertex, index) => new KeyValuePair<Vector3, int>(vertex, index)).GroupBy(pair => pair.Key);

            var normals = new List<Vector3>(mesh.normals);
            
            foreach (var positionGroup in groups)
            {
                if (positionGroup.Count() == 1) continue;

                var average = Vector3.zero;

                foreach (var pair in positionGroup)
                {
                    average += mesh.normals[pair.Value];
                }

                // If the normals cancel out, Normalize leaves a zero vector.
                average.Normalize();

                foreach (var pair in positionGroup)
                {
                    normals[pair.Value] = average;
                }
            }

            return normals;
        }

        /// <summary>
        /// The width is recorded even before assembly, but the material is written only once
        /// assembled; each mode sets the depth tests of the mask and fill passes, always with an
        /// Equal stencil compare, SilhouetteOnly forces width 0, and a mode not listed leaves the
        /// depth tests unchanged.
        /// </summary>
        private void UpdateMaterialProperties(Material fill, NonVROutlineMode mode, float width)
        {
            OutlineWidth = width;
            
            if (!isAssembled) return;

            fill.SetColor("_OutlineColor", OutlineColor);

            switch (mode)
            {
                case NonVROutlineMode.OutlineAll:
                    fill.SetFloat("_ZTestMask"   , (float) CompareFunction.Always);
                    fill.SetFloat("_ZTestFill"   , (float) CompareFunction.Always);
                    fill.SetFloat(stencilProperty, (float) CompareFunction.Equal);
                    fill.SetFloat("_OutlineWidth", width);
                    break;
                case NonVROutlineMode.OutlineVisible:
                    fill.SetFloat("_ZTestMask"   , (float) CompareFunction.Always);
                    fill.SetFloat("_ZTestFill"   , (float) CompareFunction.LessEqual);
                    fill.SetFloat(stencilProperty, (float) CompareFunction.Equal);
                    fill.SetFloat("_OutlineWidth", width);
                    break;
                case NonVROutlineMode.OutlineHidden:
                    fill.SetFloat("_ZTestMask"   , (float) CompareFunction.Always);
                    fill.SetFloat("_ZTestFill"   , (float) CompareFunction.Greater);
                    fill.SetFloat(stencilProperty, (float) CompareFunction.Equal);
                    fill.SetFloat("_OutlineWidth", width);
                    break;
                case NonVROutlineMode.OutlineAndSilhouette:
                    fill.SetFloat("_ZTestMask"   , (float) CompareFunction.LessEqual);
                    fill.SetFloat("_ZTestFill"   , (float) CompareFunction.Always);
                    fill.SetFloat(stencilProperty, (float) CompareFunction.Equal);
                    fill.SetFloat("_OutlineWidth", width);
                    break;
                case NonVROutlineMode.SilhouetteOnly:
                    fill.SetFloat("_ZTestMask"   , (float) CompareFunction.LessEqual);
                    fill.SetFloat("_ZTestFill"   , (float) CompareFunction.Greater);
                    fill.SetFloat(stencilProperty, (float) CompareFunction.Equal);
                    fill.SetFloat("_OutlineWidth", 0.0f);
                    break;
            }
        }

        public bool IsHovering
        {
            get => isHovering;
            set
            {
                if (isHovering == value) return;
                isHovering = value;
                ProcessHoverState(isHovering);
            }
        }

        private void ProcessHoverState(bool hover)
        {
            // With hover disabled or the lock on, hover changes leave the animation as it is.
            if (!allowHoverEffect || lockAnimationEffectEnabled) return;
            
            if (hover)
            {
                StartOutlineAnimation();
            }
            else
            {
                CancelOutlineAnimation();

                OutlineWidth = settings.outlines.defaultOutlineWidth;
                OutlineMode = settings.outlines.defaultOutlineMode;
            }
        }

        private void StartOutlineAnimation()
        {
            // Calls while running are ignored, so hover and lock together start a single tween.
            if (animationRunning) return;
            
            animationRunning = true;
            // animFillMat is set up for the hover mode at the default width before it is swapped
            // onto the renderers.
            UpdateMaterialProperties(animFillMat, settings.outlines.hoverOutlineMode, settings.outlines.defaultOutlineWidth);

            UpdateMaterialsSet(true);
            
            OutlineMode = settings.outlines.hoverOutlineMode;
            OutlineWidth = settings.outlines.animatedOutlineWidth;
            
            // The tween runs from the default to the animated width over animationEaseSpeed
            // seconds and back, looping forever, and each update rewrites animFillMat's width.
            var tween = LeanTween.value(settings.outlines.defaultOutlineWidth, settings.outlines.animatedOutlineWidth, settings.outlines.animationEaseSpeed)
                .setLoopPingPong()
                .setEase(settings.outlines.animationEaseType)
                .setOnUpdate(width => UpdateMaterialProperties(animFillMat, settings.outlines.hoverOutlineMode, width));

            leanTweenIds.Add(tween.id);
        }

        private void CancelOutlineAnimation()
        {
            if (animationRunning)
            {
                animationRunning = false;
            
                // Restores defaultFillMat on the renderers and resets its properties before the
                // tweens are cancelled.
                UpdateMaterialsSet(false);
                
                UpdateMaterialProperties(defaultFillMat, settings.outlines.defaultOutlineMode, settings.outlines.defaultOutlineWidth);

                for (var i = 0; i < leanTweenIds.Count; i++)
                {
                    LeanTween.cancel(leanTweenIds[i]);
                }
                
                leanTweenIds.Clear();
            }
        }

        private void UpdateMaterialsSet(bool animate)
        {
            for (int i = 0, count = materialsSets.Count; i < count; i++)
            {
                var materialsSet = materialsSets[i];
                
                if (materialsSet.renderer == null) continue;

                var materials = materialsSet.renderer.sharedMaterials.ToList();
                // Both fill materials are removed before one is appended, so repeated calls do not
                // stack them.
                RemoveOutlineMaterialsFromList(materials);

                if (animate) materials.Add(animFillMat);
                else materials.Add(defaultFillMat);

                materialsSet.renderer.materials = materials.ToArray();
            }
        }

        private bool IsAnimatingMaterial()
        {
            return IsHovering || lockAnimationEffectEnabled;
        }

        /// <summary>
        /// Enabling starts the animation whatever the hover state or allowHoverEffect; disabling
        /// cancels it when hover effects are off, otherwise re-evaluates the current hover state,
        /// which keeps a hovered piece animating and stops an idle one.
        /// </summary>
        public void LockHoverEffectEnabled(bool enable)
        {
            lockAnimationEffectEnabled = enable;

            if (lockAnimationEffectEnabled)
            {
                StartOutlineAnimation();
            }
            else if (!allowHoverEffect)
            {
                CancelOutlineAnimation();
                OutlineMode = settings.outlines.defaultOutlineMode;
            }
            else
            {
                ProcessHoverState(IsHovering);
            }
        }

        protected void Log(string msg)
        {
            // The log helpers prefix each message with the concrete class name.
            RG.Log("[" + GetType().Name + "] - " + msg);
        }
        
        protected void LogWarning(string text)
        {
            RG.LogWarn("[" + GetType().Name + "] " + text);
        }
        
        protected void LogError(string msg)
        {
            RG.LogError("[" + GetType().Name + "] - " + msg);
        }
    }
}
