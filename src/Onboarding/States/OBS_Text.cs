/*
 * Inspector-configured onboarding step that shows localized text. It names what the text attaches
 * to, with a tile coordinate for ConfiguredTile. It picks one of three ways to dismiss it, each
 * with its own settings struct, and adds optional audio and an image. Fields carrying DrawIf are
 * tied to the enum value named in their attribute. Describe builds a rich-text summary from the
 * localized string, tile, audio key and image id.
 */
using System;
using Boardgame;
using Fidelity;
using Fidelity.Localization;
using UnityEngine;
using UnityEngine.Serialization;

namespace Onboarding.States
{
    public class OBS_Text : OBS_BaseClass
    {
        public enum Target
        {
            PlayersFace,
            SelectedTile,
            PlayerPiece,
            ConfiguredTile,
            InFrontOfAvatar,
            TellT2IfYouWantMoreOptions,
        }

        [Serializable]
        public class OBS_Text_DeviceSpecificImage
        {
            public InputControllerType controllerType;
            public Sprite image;
        }

        public enum DisposeType
        {
            Time,
            Button,
            SpeakingFinished
        }

        [Serializable]
        public struct ButtonDisposeSettings
        {
            public float timeUntilButtonShows;
        }

        [Serializable]
        public struct TimeDisposeSettings
        {
            public float disposeTime;
            public bool showButton;

            [DrawIf(nameof(showButton), true)]
            public float timeUntilButtonShows;
        }

        [Serializable]
        public struct SoundFinishedDisposeSettings
        {
            public float delayAfterSoundFinished;
            public bool showButton;

            [DrawIf(nameof(showButton), true)]
            public float timeUntilButtonShows;
        }

        public Target target;

        [DrawIf(nameof(target), Target.ConfiguredTile)]
        public Vector2 tile;

        public DisposeType disposeText;

        [DrawIf(nameof(disposeText), DisposeType.Button)]
        public ButtonDisposeSettings buttonDisposeSettings;

        [DrawIf(nameof(disposeText), DisposeType.Time)]
        public TimeDisposeSettings timeDisposeSettings;

        [DrawIf(nameof(disposeText), DisposeType.SpeakingFinished)]
        public SoundFinishedDisposeSettings speakingFinishedDisposeSettings;

        public string localizedKey;
        /// <summary>
        /// FormerlySerializedAs keeps values that Unity serialized under the old field name
        /// "audio".
        /// </summary>
        [FormerlySerializedAs("audio")] public string audioKey;
        [HideInInspector] public bool warnIfAudioIsMissing;

        [HideInInspector] public GmExpression gmExpression;

        public OnboardingImageAsset.ImageId imageId;

        public override string Describe()
        {
            // Only ConfiguredTile contributes a position; other targets leave it empty.
            string positionDesc = target == Target.ConfiguredTile ? $"Tile: <{tile.x}, {tile.y}>" : "";

            // A null or empty key omits the audio line.
            string soundDesc = string.IsNullOrEmpty(audioKey) ? "" : $"Audio: {audioKey}\n";

            string imageDesc = $"Image: {imageId.ToString()}";

            // For example, tile (3, 4) and audioKey "intro" give the localized text in bold, then
            // "Tile: <3, 4>Audio: intro", then a newline and "Image: " followed by the image id.
            return $"Text '<b>{Locale.Instance.GetString(localizedKey)}</b>'\n{positionDesc}{soundDesc}{imageDesc}";
        }
    }
}
