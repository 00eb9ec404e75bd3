/*
 * Holds two process-wide static switches, both true by default.
 */
using Boardgame;

public class MotherbrainConnectivitySettings
{
	public static bool UsesParea = true;
	public static bool UsesCloudSaves = true;
}
