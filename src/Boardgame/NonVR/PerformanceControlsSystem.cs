/*
 * Hands out outline material instances for non-VR board pieces and forwards hover start and end
 * events to each piece's outline state. Mask materials are single lazy instances shared by all
 * callers; default fill materials are cached one per color; animated fill materials are pooled per
 * color, with materialsInUse marking those lent out until ReleaseMaterialInternal returns them.
 * Init must run before any getter, because every instance is cloned from templates in the effects
 * settings it caches. OnDestroy destroys every instance created here.
 */
using Boardgame.NonVR.Effects;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.NonVR
{
    public class PerformanceControlsSystem : StartupBehaviour
    {
        #region Nested Structs/Enums
        #endregion

        #region Private Vars & Props
        [SerializeField]
        private bool debug;

        /// <summary>
        /// One shared default fill material per color, kept until OnDestroy.
        /// </summary>
        private Dictionary<Color, Material> outlineFillDefaultMaterialsCache = new();
        /// <summary>
        /// Pool of animated fill materials per color; a color's list grows when every member is
        /// lent out.
        /// </summary>
        private Dictionary<Color, List<Material>> outlineFillAnimatedMaterialsCache = new();
        /// <summary>
        /// Animated fill materials currently lent out; anything in a pool list but not in this set
        /// can be handed out again.
        /// </summary>
        private HashSet<Material> materialsInUse = new HashSet<Material>();

        private Material outlineMaskDefaultMaterial;
        private Material outlineMaskHoverMaterial;
        #endregion

        #region Public Vars & Props
        #endregion

        #region Private Dependencies
        NonVREffectsSettings effectsSettings;
        #endregion

        #region Monobehaviour Callbacks
        #endregion

        #region StartupBehaviour Methods

        public override void InternalSetup()
        {
            
        }

        public override void Init()
        {
            effectsSettings = gameContext.nonVr.settings.effects;
            // Hover events come from the desktop input settings and only toggle the hovered
            // piece's outline state.
            gameContext.nonVr.settings.desktopInputSettings.StartHoveringPiece += OnStartHoveringPiece;
            gameContext.nonVr.settings.desktopInputSettings.EndHoveringPiece += OnEndHoveringPiece;
        }

        private void OnEndHoveringPiece(PiceDetectionData piece)
        {
            piece.UpdateOutlineHoverState(false);
        }

        private void OnStartHoveringPiece(PiceDetectionData piece)
        {
            piece.UpdateOutlineHoverState(true);
        }

        /// <summary>
        /// Null checks skip entries Unity already treats as destroyed.
        /// </summary>
        private void OnDestroy()
        {
            // Cleanup materials, hopefully that will make default values being set correctly in Editor mode.
            foreach (var m in outlineFillDefaultMaterialsCache)
            {
                if (m.Value != null)
                    DestroyImmediate(m.Value);
            }
            outlineFillDefaultMaterialsCache.Clear();

            foreach (var m in outlineFillAnimatedMaterialsCache)
            {
                foreach (var f in m.Value)
                {
                    if (f != null)
                        DestroyImmediate(f);
                }
            }
            outlineFillAnimatedMaterialsCache.Clear();

            if (outlineMaskDefaultMaterial != null)
                DestroyImmediate(outlineMaskDefaultMaterial);

            if (outlineMaskHoverMaterial != null)
                DestroyImmediate(outlineMaskHoverMaterial);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Creates the shared instance on the first call and returns the same one after that; the
        /// name is reset on every call.
        /// </summary>
        public Material GetDefaultOutlineMaskMaterial()
        {
            if (outlineMaskDefaultMaterial == null)
            {
                outlineMaskDefaultMaterial = GameObject.Instantiate(effectsSettings.outlines.defaultOutlineMaskMaterial);
            }
            outlineMaskDefaultMaterial.name = "Default OutlineMask (Instance)";

            return outlineMaskDefaultMaterial;
        }

        public Material GetAnimatedOutlineMaskMaterial()
        {
            if (outlineMaskHoverMaterial == null)
            {
                outlineMaskHoverMaterial = GameObject.Instantiate(effectsSettings.outlines.animatedOutlineMaskMaterial);
            }
            outlineMaskHoverMaterial.name = "Animation OutlineMask (Instance)";

            return outlineMaskHoverMaterial;
        }

        /// <summary>
        /// Clones the default fill template once per color; every caller asking for the same color
        /// gets the same instance, so changes to it show on all outlines of that color.
        /// </summary>
        public Material GetDefaultOutlineFillMaterial(Color color)
        {
            if (!outlineFillDefaultMaterialsCache.ContainsKey(color))
            {
                Material instance = GameObject.Instantiate(effectsSettings.outlines.defaultOutlineFillMaterial);
                instance.name = $"Default OutlineFill (Instance) - [{color}]";
                outlineFillDefaultMaterialsCache.Add(color, instance);
            }

            return outlineFillDefaultMaterialsCache[color];
        }

        /// <summary>
        /// Returns a free pooled material for the color, creating one when all are lent out.
        /// Example: two requests for red with nothing released give m1, then a new m2; after
        /// ReleaseMaterialInternal(m1) the next red request gets m1 again. The first request for a
        /// new color creates the list and one material, which the loop then finds free.
        /// </summary>
        public Material GetAnimatedOutlineFillMaterial(Color color)
        {
            if (!outlineFillAnimatedMaterialsCache.ContainsKey(color))
            {
                outlineFillAnimatedMaterialsCache.Add(color, new List<Material>());
                AddNewAnimatedFillMaterial(color); // Add first material.
            }

            foreach (var m in outlineFillAnimatedMaterialsCache[color]) // Get one of exisiting materials.
            {
                if (!materialsInUse.Contains(m))
                {
                    materialsInUse.Add(m);
                    return m;
                }
            }

            Material newMaterial = AddNewAnimatedFillMaterial(color); // Not found a free material? Add a new one.
            materialsInUse.Add(newMaterial);

            return newMaterial;
        }

        /// <summary>
        /// Clones the animated template, appends it to the color's list, creating the list if
        /// needed, and returns it without marking it in use; the caller does that.
        /// </summary>
        private Material AddNewAnimatedFillMaterial(Color color)
        {
            if (!outlineFillAnimatedMaterialsCache.ContainsKey(color))
            {
                outlineFillAnimatedMaterialsCache.Add(color, new List<Material>());
            }

            Material material = GameObject.Instantiate(effectsSettings.outlines.animatedOutlineFillMaterial);
            material.name = $"Animation OutlineFill (Instance) - [{color}]";
            outlineFillAnimatedMaterialsCache[color].Add(material);

            return material;
        }


        /// <summary>
        /// Makes an animated fill material available again; it stays in its pool list and is not
        /// destroyed. Releasing one that is not lent out does nothing.
        /// </summary>
        public void ReleaseMaterialInternal(Material material)
        {
            materialsInUse.Remove(material);
        }
        #endregion

        #region Private Methods
        private void Log(string text)
        {
        }
        void LogWarning(string text)
        {
        }
        /// <summary>
        /// Only errors produce output, each prefixed with the class name.
        /// </summary>
        void LogError(string text)
        {
            Prototyping.RG.LogError($"{GetType().Name}: {text}");
        }
        #endregion

        #region Event Handlers
        #endregion
    }
}
