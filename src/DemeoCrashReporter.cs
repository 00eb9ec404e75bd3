/*
 * Passes a key and value to Unity's crash report handler as user metadata.
 */
using UnityEngine.CrashReportHandler;

public static class DemeoCrashReporter
{
	public static void SetMetaData(string key, string value)
	{
		CrashReportHandler.SetUserMetadata(key, value);
	}
}
