/*
 * Holds designer-tuned data for non-VR visual effects in one ScriptableObject asset: wall dissolve
 * profiles, outline materials and colors, info-panel and skirmish-view animation values, and the
 * post-processing profile for each game type. The nested structs are plain serialized groups shown
 * under separator headers in the Inspector. GetPieceOutlineColor and
 * PostProcessingSettings.GetProfile search their arrays and throw when nothing matches, while
 * SetCurrentHideWallsEffectProfile picks a dissolve profile and leaves the current one unchanged
 * when none matches.
 */
using Boardgame.NonVR.Effects;
using Fidelity;
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Boardgame.NonVR
{
    [CreateAssetMenu(fileName = "NonVREffectsSettings", menuName = "ScriptableObjects/Non VR/NonVR Effects Settings", order = 0)]
    public class NonVREffectsSettings : ScriptableObject
    {
        #region Nested Structs/Enums
        /// <summary>
        /// The chosen profile lives in a private field without SerializeField, so Unity does not
        /// save it with the asset, and it holds a default value until
        /// SetCurrentHideWallsEffectProfile runs.
        /// </summary>
        [Serializable]
        public struct HideWallsEffectSettings
        {
            public bool enabled;
            [ArrayElementTitle("profileId")]
            public DissolveEffectProfile[] profiles;

            DissolveEffectProfile currentProfile;
            /// <summary>
            /// The readonly getter lets the property be read from a readonly copy of the struct
            /// without a defensive copy.
            /// </summary>
            public DissolveEffectProfile CurrentProfile { readonly get => currentProfile; set => currentProfile = value; }
            public string[] effectedMaterialsNames; // Materials that have a wall dissolve effect.
        }

        [Serializable]
        public struct DissolveEffectProfile
        {
            public DissolveProfileId profileId;
            public float falloff;
            public float textureSize;
            public Texture2D dissolveTexture;
        }

        public enum DissolveProfileId
        {
            Effect0,
            Effect1,
            Effect2,
            Effect3,
        }

        /// <summary>
        /// Outline color for one board piece kind, found by GetPieceOutlineColor.
        /// </summary>
        [Serializable]
        public struct BoardPieceOutline
        {
            public DataKeys.BoardPieceId id;
            public Color color;
        }

        [Serializable]
        public struct OutlineEffectSettings
        {
            public Material defaultOutlineMaskMaterial;
            public Material defaultOutlineFillMaterial;

            public Material animatedOutlineMaskMaterial;
            public Material animatedOutlineFillMaterial;

            public Color enemyColor;
            public Color botColor;
            public BoardPieceOutline[] boardPiecesColors;

            public NonVROutlineMode defaultOutlineMode;
            public NonVROutlineMode hoverOutlineMode;
            public float defaultOutlineWidth;
            public float animatedOutlineWidth;

            public LeanTweenType animationEaseType;
            public float animationEaseSpeed;
        }

        [Serializable]
        public struct InfoPanelAnimationSettings
        {
            public float scaleTime;
            public float alphaTime;
            public float delay;
            public LeanTweenType scaleEaseType;
            public LeanTweenType alphaEaseType;
            public Vector3 showedScale;
            public Vector3 initialScale;

            public float basePieceOffset;
            public float leftScreenEdgeOffset;
            public float rightScreenEdgeOffset;
            public float rightScreenEdgeOffsetWithTradePrompt;
            public float rightScreenEdgeOffsetWithTradePromptDocked;
            public float topScreenEdgeOffset;
            public float bottomScreenEdgeOffset;
            public int panelBaseSize;
            public int gridRowHeight;
            public float guardianHealthbarOffset;
            public LeanTweenType moveEaseType;
            public float moveAnimTime;
            public Vector2 ignoreMoveRange;
        }

        [Serializable]
        public struct ColorsSettings
        {
            public Color infoPanelHeroName;
            public Color infoPanelEnemyName;
        }

        [Serializable]
        public struct SkirmishModeViewSettings
        {
            public float dropInSlotAnimTime;

            public float returnToParentAnimTime;

            public float dragButtonAnimTime;
            public Vector3 buttonInSlotScale;
            public Vector3 dragbuttonScale;

            public LeanTweenType dropInSlotAnimType;
            public LeanTweenType returnToParentAnimType;
            public LeanTweenType dragButtonAnimType;
        }

        [Serializable]
        public class PostProcessingSettings
        {
            [ArrayElementTitle("gameType")]
            public PostProcessProfilesBinding[] profilesBindings;

            /// <summary>
            /// Copies only the array reference, so the new instance and defaults share one bindings
            /// array, and edits to its elements show in both.
            /// </summary>
            public PostProcessingSettings(PostProcessingSettings defaults)
            {
                profilesBindings = defaults.profilesBindings;
            }

            /// <summary>
            /// Returns the first binding whose gameType matches, scanning in array order; a missing
            /// type throws instead of returning null, so every game type used at runtime needs an
            /// entry.
            /// </summary>
            public PostProcessProfile GetProfile(LevelSequence.GameType gameType)
            {
                for (int i = 0; i < profilesBindings.Length; i++)
                {
                    if (profilesBindings[i].gameType == gameType)
                        return profilesBindings[i].profile;
                }

                throw new Exception($"Missing PostProcessing profile for {gameType}");
            }
        }

        [Serializable]
        public struct PostProcessProfilesBinding
        {
            public LevelSequence.GameType gameType;
            public PostProcessProfile profile;
        }
        #endregion

        #region Private Vars & Props
        /// <summary>
        /// Header text is built from this as dashes, title, dashes.
        /// </summary>
        const string line = "------------";
        #endregion

        #region Public Vars & Props
        [Space]
        [Header(line + " Hiding walls " + line)]
        public HideWallsEffectSettings hideWalls;

        [Space]
        [Header(line + " Outlines " + line)]
        public OutlineEffectSettings outlines;

        [Space]
        [Header(line + " Info panel " + line)]
        public InfoPanelAnimationSettings infoPanel;

        [Space]
        [Header(line + " Skirmish mode setup view " + line)]
        public SkirmishModeViewSettings skirmishModeView;

        [Space]
        [Header(line + " Post Processing Settings " + line)]
        public PostProcessingSettings postProcessing;
        #endregion

        #region Private Dependencies
        #endregion

        #region Monobehaviour Methods
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the first matching entry in boardPiecesColors; a piece with no entry throws, so
        /// each outlined piece kind needs a color entry.
        /// </summary>
        public Color GetPieceOutlineColor(DataKeys.BoardPieceId pieceId)
        {
            for (int i = 0; i < outlines.boardPiecesColors.Length; i++)
            {
                if (outlines.boardPiecesColors[i].id == pieceId)
                {
                    return outlines.boardPiecesColors[i].color;
                }
            }

            throw new Exception($"Missing outline color declaration for {pieceId} board piece.");
        }

        /// <summary>
        /// Copies the first profile whose id matches into hideWalls.CurrentProfile. hideWalls is a
        /// struct field and the assignment goes through the field itself, so the change stays on
        /// this asset instance. If no profile matches, the current profile is left as it was.
        /// </summary>
        public void SetCurrentHideWallsEffectProfile(DissolveProfileId profileId)
        {
            foreach (DissolveEffectProfile effect in hideWalls.profiles)
            {
                if(effect.profileId == profileId)
                {
                    hideWalls.CurrentProfile = effect;
                    return;
                }
            }
        }
        #endregion

        #region Private Methods
        #endregion

        #region Event Handlers
        #endregion
    }
}
