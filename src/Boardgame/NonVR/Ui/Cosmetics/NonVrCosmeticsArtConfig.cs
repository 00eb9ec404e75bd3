/*
 * A ScriptableObject asset, created from the editor's asset menu, that holds one highlighted
 * square sprite per cosmetic category page. It maps a ProgressionViewBase.PageType to that sprite.
 * Twelve page types are mapped, each to its own field. Any other page type throws, so callers must
 * pass only these cosmetic category pages. The fields are filled in the inspector, and a field
 * left empty makes the lookup return null instead of failing.
 */
using System;
using UnityEngine;

namespace Boardgame.NonVR.Ui.Cosmetics
{
    /// <summary>
    /// The menu attribute gives new assets the default file name NonVrCosmeticsArtConfig and puts
    /// the entry at position 0 under ScriptableObjects/Non VR.
    /// </summary>
    [CreateAssetMenu(fileName = "NonVrCosmeticsArtConfig", menuName = "ScriptableObjects/Non VR/Cosmetics Art Config", order = 0)]
    public class NonVrCosmeticsArtConfig : ScriptableObject
    {
        [SerializeField]
        private Sprite guardianCategorySquareHighlighted;

        [SerializeField]
        private Sprite hunterCategorySquareHighlighted;

        [SerializeField]
        private Sprite assassinCategorySquareHighlighted;

        [SerializeField]
        private Sprite sorcererCategorySquareHighlighted;

        [SerializeField]
        private Sprite bardCategorySquareHighlighted;

        [SerializeField]
        private Sprite warlockCategorySquareHighlighted;

        [SerializeField]
        private Sprite barbarianCategorySquareHighlighted;

        [SerializeField]
        private Sprite drawLineCategorySquareHighlighted;

        [SerializeField]
        private Sprite gloveCategorySquareHighlighted;

        [SerializeField]
        private Sprite baseplateCategorySquareHighlighted;

        [SerializeField]
        private Sprite maskCategorySquareHighlighted;

        [SerializeField]
        private Sprite dice12CategorySquareHighlighted;

        /// <summary>
        /// A plain switch with one return per case; nothing is cached, so a change to the asset
        /// shows on the next call.
        /// </summary>
        public Sprite GetHighlightedSpriteForCategory(ProgressionViewBase.PageType category)
        {
            // Each case returns its serialized field as is, so an unassigned sprite comes back as
            // null and the caller gets no warning.
            switch (category)
            {
                case ProgressionViewBase.PageType.GuardianCosmetics:
                    return guardianCategorySquareHighlighted;
                case ProgressionViewBase.PageType.HunterCosmetics:
                    return hunterCategorySquareHighlighted;

                case ProgressionViewBase.PageType.AssassinCosmetics:
                    return assassinCategorySquareHighlighted;
                case ProgressionViewBase.PageType.SorcererCosmetics:
                    return sorcererCategorySquareHighlighted;
                case ProgressionViewBase.PageType.BardCosmetics:
                    return bardCategorySquareHighlighted;

                case ProgressionViewBase.PageType.WarlockCosmetics:
                    return warlockCategorySquareHighlighted;
                case ProgressionViewBase.PageType.BarbarianCosmetics:
                    return barbarianCategorySquareHighlighted;
                case ProgressionViewBase.PageType.DrawLineCosmetic:
                    return drawLineCategorySquareHighlighted;
                case ProgressionViewBase.PageType.GloveCosmetics:
                    return gloveCategorySquareHighlighted;
                case ProgressionViewBase.PageType.BaseplateCosmetics:
                    return baseplateCategorySquareHighlighted;
                case ProgressionViewBase.PageType.MaskCosmetics:
                    return maskCategorySquareHighlighted;
                case ProgressionViewBase.PageType.Dice12Cosmetics:
                    return dice12CategorySquareHighlighted;

                default:
                    // Page types that are not cosmetic categories fail loudly here rather than
                    // getting a wrong or empty highlight sprite.
                    throw new ArgumentOutOfRangeException(nameof(category), category, null);
            }
        }
    }
}
