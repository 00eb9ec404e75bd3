/*
 * Asks PlayFab whether this build's version should be upgraded. In Awake it adds a title id
 * component and builds a version string from the major and minor version plus a platform suffix.
 * StartValidation then runs a coroutine that waits for the environment lookup and stores
 * RecommendVersionUpgrade in a single result object. IsValidating and HasResult show where that
 * run is.
 */
using System.Collections;
using PlayFab;
using Prototyping;
using EvbeDex;
using EvbeDex.PlayFab;
using UnityEngine;

namespace VersionValidation
{
    public class VersionValidator : MonoBehaviour, IVersionValidator
    {
        private const string LogCat = "VersionValidator";
        private const string GameName = "demeo";
        
        /// <summary>
        /// The same result object is returned on every call, so a later run changes results that
        /// callers already hold.
        /// </summary>
        private readonly VersionValidationResult result = new VersionValidationResult() {updateNeeded = false};

        private PlayFabTitleIdComponent playFabTitleIdComponent;
        private string version;

        public bool IsValidating { get; private set; }
        public bool HasResult { get; private set; }

        private void Awake()
        {
            // Awake must run before StartValidation, because the coroutine uses this component and
            // the version string.
            playFabTitleIdComponent = this.gameObject.AddComponent<PlayFabTitleIdComponent>();
            version = VersionInformationExt.MajorMinorVersion;

            // Override version if using another build
            var platform = MotherbrainGlobalVars.SelectedPlatform;
            // Example: on Pico, a major-minor version of 1.4 becomes "1.4-Pico". Presto and
            // NonVrPlayStation5 both use "-Playstation", and other platforms add nothing.
            string extra = platform switch
            {
                MotherbrainPlatform.Presto => "-Playstation",
                MotherbrainPlatform.Pico => "-Pico",
                MotherbrainPlatform.ViveXR => "-ViveXR",
                MotherbrainPlatform.NonVrPlayStation5 => "-Playstation",
                _ => ""
            };
            version += extra;
        }

        public void StartValidation()
        {
            // A second call during a run is logged and ignored, so only one coroutine runs at a
            // time.
            if (IsValidating)
            {
                RG.Log(LogCat, "Cannot start validation since already in progress.");
                return;
            }

            IsValidating = true;
            HasResult = false;
            RG.Log(LogCat, "Starting validation for version " + version);
            StartCoroutine(ValidationCoroutine());
        }

        private IEnumerator ValidationCoroutine()
        {
            var playFabEnvironmentTask = playFabTitleIdComponent.GetPlayFabEnvironment(Boardgame.PlayerData.PlayFabReferenceData.GetDefaultEnvironment(), GameName, version);
            // The lookup is checked once per frame until its task completes.
            yield return new WaitUntil(() => playFabEnvironmentTask.IsCompleted);

            result.updateNeeded = playFabEnvironmentTask.Result.RecommendVersionUpgrade;

            IsValidating = false;
            HasResult = true;
            RG.Log(LogCat, $"Finished validation. Update needed: {result.updateNeeded}");
        }

        public VersionValidationResult GetValidationResult()
        {
            return result;
        }
    }
}
