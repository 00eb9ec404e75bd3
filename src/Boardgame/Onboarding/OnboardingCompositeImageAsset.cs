/*
 * Builds a per-controller lookup from image id to sprite by merging several OnboardingImageAsset
 * sets. Each id takes its sprite from the first entry of compositeAssets that applies to the
 * controller type and contains that id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Boardgame.Onboarding
{
    [CreateAssetMenu(menuName = "ScriptableObjects/OnboardingCompositeImageAsset")]
    public class OnboardingCompositeImageAsset : ScriptableObject
    {
        [Header("Combine image assets, in prio order - 0 is chosen before 1")]
        public OnboardingImageAsset[] compositeAssets;

        public Dictionary<OnboardingImageAsset.ImageId, Sprite> CreateLookupTable(InputControllerType controllerType)
        {
            var imageIds = Enum.GetValues(typeof(OnboardingImageAsset.ImageId));
            var lookupTable = new Dictionary<OnboardingImageAsset.ImageId, Sprite>(imageIds.Length);
            foreach (OnboardingImageAsset.ImageId imageId in imageIds)
            {
                bool imageFound = false;
                for (int i = 0; i < compositeAssets.Length; i++)
                {
                    OnboardingImageAsset onboardingImageAsset = compositeAssets[i];
                    // An asset whose first platform is None applies to every controller type;
                    // otherwise its platforms must include controllerType.
                    if (onboardingImageAsset.platforms[0] == InputControllerType.None || onboardingImageAsset.platforms.Contains(controllerType))
                    {
                        for (int j = 0; j < onboardingImageAsset.images.Length; j++)
                        {
                            if (onboardingImageAsset.images[j].id == imageId)
                            {
                                // Each id is added at most once, from the first matching asset and
                                // first matching image. Ids that no applicable asset provides are
                                // left out, so indexing them throws KeyNotFoundException.
                                lookupTable.Add(imageId, onboardingImageAsset.images[j].image);
                                imageFound = true;
                                break;
                            }
                        }
                    }

                    if (imageFound)
                    {
                        break;
                    }
                }
            }

            return lookupTable;
        }
    }
}
