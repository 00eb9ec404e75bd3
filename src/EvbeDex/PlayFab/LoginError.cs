/*
 * Login outcomes: None is 0 and the default, then Banned and Error.
 */
namespace EvbeDex.PlayFab
{ 
    public enum LoginError
    { 
        None,
        Banned,
        Error
    }
}
