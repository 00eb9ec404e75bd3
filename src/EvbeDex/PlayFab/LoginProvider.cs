/*
 * Login methods: CustomId is 0 and the default, then Steam and UserNamePassword.
 */
namespace EvbeDex.PlayFab
{
    public enum LoginProvider
    {
        CustomId,
        Steam,
        UserNamePassword,
    }
}
