/*
 * Applies the level's fog on Awake and registers itself with VR_MR_SwitchFX. lerp blends from
 * MRFogSettings at 0 to the level settings at 1.
 */
using UnityEngine;

public class FogOfWarLevelSettings : MonoBehaviour {
	public FogOfWarSetting settings;
	public FogOfWarSetting MRFogSettings;
	
	private void Awake() {
		settings.Apply();
		VR_MR_SwitchFX.fogSettings = this;
	}

	public void lerp(float t) {
		if(MRFogSettings != null) {
			this.settings.lerpValues(t, MRFogSettings, this.settings);
		}
	}
}
