/*
 * Builds the connection string from the major.minor version and lets the modding API rewrite it.
 * It then appends the PVP suffix plus the applied config ID when PVP is running, and the MR
 * milestone suffix when that flag is set, logging the result. For a modded version V and config ID
 * C with both flags set, the result is V_PVPC_MRMilestone.
 */
using Boardgame.Modding;
using Boardgame.NonVR;
using EvbeDex;
using RG = Prototyping.RG;

/// <summary>
/// Determines the connection string based on build configuration and game state
/// </summary>
public class ConnectionStringProvider
{
	private readonly ConfigOverrideController configOverrideController;
	private bool crossplayEnabled = true;

	private const string CONNECTION_STRING_DEV_SUFFIX = "_Development";
	private const string CONNECTION_STRING_DEMO_SUFFIX = "_DEMO";
	private const string CONNECTION_STRING_PVP_SUFFIX = "_PVP";
	private const string CONNECTION_STRING_MR_MILESTONE_SUFFIX = "_MRMilestone";

	public ConnectionStringProvider(ConfigOverrideController configOverrideController)
	{
		this.configOverrideController = configOverrideController;
	}

	public string GetConnectionString()
	{
		string connectionString = VersionInformationExt.MajorMinorVersion;
		ModdingAPI.ModifyConnectionString(ref connectionString);

		// Apply PVP suffix + config ID if running PVP mode
		if (MotherbrainGlobalVars.IsRunningPVP)
		{
			connectionString += CONNECTION_STRING_PVP_SUFFIX;
			
			// The config ID is appended directly after the suffix, with no separator.
			connectionString += configOverrideController.AppliedConfigId;
		}

		if (MotherbrainGlobalVars.IsMRMilestone)
		{
			connectionString += CONNECTION_STRING_MR_MILESTONE_SUFFIX;
		}
		
		RG.Log("[GameStateMachine] - ConnectionString: " + connectionString);
		
		return connectionString;
	}

	/// <summary>
	/// Logs the new value, tagged with the class name, before storing it.
	/// </summary>
	public void SetCrossplayState(bool isEnabled)
	{
	    RG.Log(this.GetType().Name,$"Crossplay enabled: {isEnabled}");
		crossplayEnabled = isEnabled;
	}
}
