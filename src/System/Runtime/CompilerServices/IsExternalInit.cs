#if !(NET_STANDARD_2_0 || NETCOREAPP)
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// This is a placeholder class to work around an issue where the record keyword is not supported by the compiler.
    /// see: https://github.com/dotnet/csharplang/issues/3632
    /// </summary>
    public class IsExternalInit {}
}
#endif
