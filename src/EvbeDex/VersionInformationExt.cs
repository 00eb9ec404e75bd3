/*
 * Builds a "major.minor" version string from the build information. If there is no build
 * information it returns "adhoc". If the version array has fewer than two parts, it logs an error
 * and returns the full version string.
 */
using Fidelity.VersionInfo;
using Prototyping;

namespace EvbeDex
{
    public static class VersionInformationExt
    {
        private const string AdHocVersion = "adhoc";
        public static string MajorMinorVersion
        {
            get
            {
                var buildInfo = BuildInformation.GetInstance();
                if (buildInfo == null)
                {
                    return AdHocVersion;
                }

                // For example, a versionArray of 1, 4, 2 gives "1.4", and any parts after the
                // second are dropped.
                if (buildInfo.versionArray.Length >= 2)
                {
                    return buildInfo.versionArray[0] + "." + buildInfo.versionArray[1];
                }
                RG.LogError("Missing version id in BuildInformation versionArray");
                return buildInfo.versionString;
            }
        }
    }
}
