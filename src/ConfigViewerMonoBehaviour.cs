/*
 * Copies the active config into serialized text fields for inspection. It shows the config file
 * path (or a notice when there is none), all loaded values, and the missing keys, which are
 * refreshed whenever the config reports an unknown key.
 */
using AlmeTo;
using UnityEngine;

public class ConfigViewerMonoBehaviour : MonoBehaviour
{

	[SerializeField]
	private string configPath;

	[SerializeField]
	[TextArea(3, 3)]
	private string lookForConfig;

	[SerializeField]
	[TextArea(1, 10)]
	private string loadedConfig;
	[SerializeField]
	[TextArea(1, 10)]
	private string missingConfigKeys;

	private void Awake()
	{
		IDebugConfig icfg = Config.Instance as IDebugConfig;
		configPath = icfg.GetConfigFilePath();
		if (string.IsNullOrEmpty (configPath)) {
			configPath = "No config file found!";
		}
		loadedConfig = icfg.DebugGetConfigValues ();
		icfg.OnNonExistantKeyFound += OnNonExistantKeyFound;
		// Called once directly so the missing-keys field is filled right away; the argument is not
		// used.
		OnNonExistantKeyFound ("");
	}

	private void OnNonExistantKeyFound(string missingKey)
	{
		missingConfigKeys = Config.DebugInstance.DebugGetMissingValues ();
	}
}
