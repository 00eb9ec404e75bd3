/*
 * Holds the outcome of a version check, which is whether an update is needed.
 */
namespace VersionValidation
{
    public class VersionValidationResult
    {
        public bool updateNeeded;
    }
}
