/*
 * Declares a validator that is started, reports whether it is validating or has a result, and
 * returns a VersionValidationResult.
 */
namespace VersionValidation
{ 
    public interface IVersionValidator
    {
        public void StartValidation();
        public bool IsValidating { get; }
        
        public bool HasResult { get; }
        
        public VersionValidationResult GetValidationResult();
    }
}
