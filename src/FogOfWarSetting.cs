/*
 * Stores one fog-of-war look as an asset and writes it into global shader properties and keywords,
 * so every material that reads those globals changes together. Apply writes this asset alone,
 * while lerpValues blends two assets field by field with t, where 0 gives A and 1 gives B. Mist
 * values and the MIST keywords are set only when either asset enables mist. Otherwise both
 * keywords are turned off and the apply flag is set to zero.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Fog of War Level Setting")]
public class FogOfWarSetting : ScriptableObject
{
	private const string FOGOFWAR_SHADER_COLOR_PROPERTY = "_FogOfWarColor";
	private const string FOGOFWAR_SHADER_INFLUENCE_PROPERTY = "_FogOfWarInfluence";
	private const string FOGOFWAR_SHADER_LIGHTREDUCTION_PROPERTY = "_FogOfWarLightReduction";
	private const string FOGOFWAR_SHADER_MIST_MIN_DIST = "_FogOfWarMistMinDistToCamera";
	private const string FOGOFWAR_SHADER_MIST_MAX_DIST = "_FogOfWarMistMaxDistToCamera";
	private const string FOGOFWAR_SHADER_MIST_COLOR = "_FogOfWarMistColor";
	private const string FOGOFWAR_SHADER_MIST_MAX_AMOUNT = "_FogOfWarMistMaxAmount";
	private const string FOGOFWAR_SHADER_MIST_START_WORLD_POS_Y = "_FogOfWarMistStartWorldPosY";
	private const string FOGOFWAR_SHADER_APPLY_MIST = "_FogOfWarApplyMist";
	private const string FOGOFWAR_SHADER_MIST_NOISE_TEXTURE = "_MistNoiseTex";
	private const string FOGOFWAR_SHADER_MIST_NOISE_INTENSITY = "_MistNoiseIntensity";
	private const string FOGOFWAR_SHADER_MIST_WALL_INTENSITY = "_MistWallIntensity";
	
	private const string FOGOFWAR_SHADER_MIST_KEYWORD = "MIST";
	private const string FOGOFWAR_SHADER_MIST_NOISE_KEYWORD = "MISTNOISE";

	[SerializeField] private Color color;
	[Range(0, 1)] [SerializeField] private float influence = 1.0f;
	[Range(0, 1)] [SerializeField] private float lightReduction;
	
	[Header("Mist settings")]
	[SerializeField] private bool applyMist;
	[SerializeField] [Range(0, 500)] private int mistMinDist = 10;
	[SerializeField] [Range(0, 500)] private int mistMaxDist = 100;
	[SerializeField] [Range(0, 1)] private float mistMaxAmount;
	[SerializeField]private float mistStartWorldPosY = 0;
	[SerializeField] [Range(0, 1)] private float mistNoiseIntensity = 1.0f;
	[SerializeField] [Range(0, 1)] private float mistWallIntensity = 1.0f;
	[SerializeField] private Color mistColor;
	[SerializeField] private Texture2D mistNoiseTexture;

	public void Apply() {
		// Passing this asset as both ends makes every lerp return this asset's own values.
		lerpValues(1f, this, this);
	}

	public void lerpValues(float t, FogOfWarSetting A, FogOfWarSetting B) {
		Shader.SetGlobalColor(FOGOFWAR_SHADER_COLOR_PROPERTY, Color.Lerp(A.color, B.color, t));
		Shader.SetGlobalFloat(FOGOFWAR_SHADER_INFLUENCE_PROPERTY, Mathf.Lerp(A.influence, B.influence, t));
		Shader.SetGlobalFloat(FOGOFWAR_SHADER_LIGHTREDUCTION_PROPERTY, Mathf.Lerp(A.lightReduction, B.lightReduction, t));

		// Mist stays on for the whole blend if either end uses it, so a fade between a misty asset
		// and a clear one keeps the mist keyword enabled throughout.
		if(A.applyMist || B.applyMist) {
			Shader.SetGlobalInt(FOGOFWAR_SHADER_APPLY_MIST, 1);
			// Distances are lerped as floats and then truncated to int: 10 and 15 at t 0.5 give
			// 12.5, which is sent as 12.
			Shader.SetGlobalInt(FOGOFWAR_SHADER_MIST_MIN_DIST, (int) Mathf.Lerp(A.mistMinDist, B.mistMinDist, t));
			Shader.SetGlobalInt(FOGOFWAR_SHADER_MIST_MAX_DIST, (int) Mathf.Lerp(A.mistMaxDist, B.mistMaxDist, t));
			Shader.SetGlobalColor(FOGOFWAR_SHADER_MIST_COLOR, Color.Lerp(A.mistColor, B.mistColor, t));
			Shader.SetGlobalFloat(FOGOFWAR_SHADER_MIST_MAX_AMOUNT, Mathf.Lerp(A.mistMaxAmount, B.mistMaxAmount, t));
			Shader.SetGlobalFloat(FOGOFWAR_SHADER_MIST_START_WORLD_POS_Y, Mathf.Lerp(A.mistStartWorldPosY, B.mistStartWorldPosY, t));
			Shader.SetGlobalFloat(FOGOFWAR_SHADER_MIST_WALL_INTENSITY, Mathf.Lerp(A.mistWallIntensity, B.mistWallIntensity, t));

			Shader.EnableKeyword(FOGOFWAR_SHADER_MIST_KEYWORD);

			if (mistNoiseTexture != null) {
				Shader.EnableKeyword(FOGOFWAR_SHADER_MIST_NOISE_KEYWORD);
				// The noise texture is not blended; B's texture is bound for any t.
				Shader.SetGlobalTexture(FOGOFWAR_SHADER_MIST_NOISE_TEXTURE, B.mistNoiseTexture);
				Shader.SetGlobalFloat(FOGOFWAR_SHADER_MIST_NOISE_INTENSITY, Mathf.Lerp(A.mistNoiseIntensity, B.mistNoiseIntensity, t));
			} else {
				Shader.DisableKeyword(FOGOFWAR_SHADER_MIST_NOISE_KEYWORD);
			}
		} else {
			// Both keywords and the apply flag are reset here, so mist switched on by an earlier
			// call does not stay on in the globals.
			Shader.DisableKeyword(FOGOFWAR_SHADER_MIST_KEYWORD);
			Shader.DisableKeyword(FOGOFWAR_SHADER_MIST_NOISE_KEYWORD);
			Shader.SetGlobalInt(FOGOFWAR_SHADER_APPLY_MIST, 0);
		}
	}
}
