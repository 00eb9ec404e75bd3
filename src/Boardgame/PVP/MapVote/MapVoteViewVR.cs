/*
 * VR map vote panel. Show activates it, rebuilds the options and turns it toward the active
 * camera. The options are laid out on a grid: one per enabled level in list order, then a final
 * Random option. Clicks reach the controller through the inherited onLevelChosen and
 * onRandomChosen callbacks. Preview sprites are looked up by a name derived from each level's
 * scene path, and Hide only deactivates the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Boardgame.PVP.MapVote
{
    public class MapVoteViewVR : MapVoteViewBase
    {
        [SerializeField] private MapVoteOptionVR optionPrefab;
        [SerializeField] private List<Sprite> levelSprites;
        [SerializeField] private TextMeshPro debugStatusText;

        [Header("Options layout")]
        [SerializeField] private Transform optionsRoot;
        [SerializeField] private int optionsPerRow = 4;
        [SerializeField] private float horizontalSpacing = 5f;
        [SerializeField] private float verticalSpacing = 6.5f;

        public override void Show(List<LevelDefinition> levels)
        {
            gameObject.SetActive(true);
            ConstructOptions(levels);
            RotateViewToPlayer();
            debugStatusText.gameObject.SetActive(false);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }

        public override void ShowVoteResult(PlayerId voteWinner, LevelDefinition level, bool wasRandom)
        {

        }

        public override void ShowVoteProgress(List<(PlayerId, LevelDefinition?)> playersMapChoices)
        {
        }

        private void ConstructOptions(List<LevelDefinition> levels)
        {
            // Destroy takes effect at the end of the frame, so childCount doesn't shrink while the
            // old options are being removed.
            for (var i = 0; i < optionsRoot.childCount; i++)
            {
                Destroy(optionsRoot.GetChild(i).gameObject);
            }

            for (int i = 0; i < levels.Count; i++)
            {
                AddOption(i, levels[i]);
            }

            // The Random option goes in the slot after all levels.
            AddOption(levels.Count, null);
        }

        private void AddOption(int index, LevelDefinition? level)
        {
            // Width of a full row, halved below to centre the columns on x = 0.
            float rowWidth = (optionsPerRow - 1) * horizontalSpacing;

            var optionObject = Instantiate(optionPrefab);
            optionObject.transform.parent = optionsRoot;
            optionObject.transform.localRotation = Quaternion.identity;
            optionObject.transform.localScale = Vector3.one;
            // Column is index % optionsPerRow and row is index / optionsPerRow (integer division):
            // with the defaults, index 6 gives x = 2*5 - 7.5 = 2.5 and y = -6.5.
            optionObject.transform.localPosition = new Vector3((index % optionsPerRow * horizontalSpacing) - rowWidth / 2,
                Mathf.Floor(index / optionsPerRow) * -verticalSpacing, 0);

            bool isRandom = !level.HasValue;
            // Display name and sprite key: the part of sceneName after its last '/'.
            var name = isRandom ? "Random" : level.Value.sceneName.Split("/").Last();
            optionObject.Show(name, GetLevelSprite(name));
            // Each closure keeps its own level, so every option reports the level it was built
            // for.
            optionObject.onClicked = () =>
            {
                if (isRandom)
                {
                    onRandomChosen?.Invoke();
                }
                else
                {
                    onLevelChosen?.Invoke(level.Value);
                }
            };
        }

        private Sprite GetLevelSprite(string levelName)
        {
            foreach (var sprite in levelSprites)
            {
                // Sprites must be named like the level plus "_Preview"; with no match VR shows the
                // option with a null sprite.
                if (sprite.name == levelName + "_Preview")
                {
                    return sprite;
                }
            }

            return null;
        }

        private void RotateViewToPlayer()
        {
            // Vector from the panel to the camera, flattened by zeroing y so the panel only turns
            // about the vertical axis.
            var pos = Prototyping.RG.ActiveCamera.transform.position - transform.position;
            pos.y = 0;
            // Forward points horizontally away from the camera, so the camera looks along the
            // panel's forward axis.
            transform.forward = -pos;
        }
    }
}
