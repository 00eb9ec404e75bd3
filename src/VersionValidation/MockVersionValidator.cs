/*
 * Stands in for a version validator with a fixed answer. It reports a result at all times, never
 * reports that it is validating, and its StartValidation only logs. The updateNeeded flag is set
 * once in the constructor.
 */
using Prototyping;

namespace VersionValidation
{
    public class MockVersionValidator : IVersionValidator
    {
        private const string logCat = "MockVersionValidator";

        private readonly VersionValidationResult result;


        /// <summary>
        /// Because HasResult is true from construction, callers can read the result without calling
        /// StartValidation.
        /// </summary>
        public bool IsValidating => false;
        public bool HasResult => true;

        public MockVersionValidator(bool requireUpdate)
        {
            result = new VersionValidationResult
            {
                updateNeeded = requireUpdate
            }; 
        }
        
        public void StartValidation()
        {
            RG.Log(logCat, $"Starting and finishing mock validation. Update needed: {result.updateNeeded}");
        }

        public VersionValidationResult GetValidationResult()
        {
            return result;
        }
    }
}
