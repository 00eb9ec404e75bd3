/*
 * Spawns and removes particle effects for a piece's status effects. Each effect type is tracked at
 * most once in visualStatusEffects. A looping effect keeps its instance there until the effect
 * ends, while a one-shot instance goes to particleSystems and is destroyed in Update once all its
 * systems stop. Init must run before effects arrive, to supply the wobble holder and internal
 * assets; OnAssembled does nothing. While PVP stealth is present, other looping effects are
 * hidden, and removing stealth shows them again.
 */
using System.Collections.Generic;
using Boardgame.Ui;
using UnityEngine;

namespace Boardgame {
namespace BoardPiece {
public class StatusEffectParticlesView : MonoBehaviour, IBoardPieceComponent, StatusEffectViewBase {

	/// <summary>
	/// One entry per effect type; an entry may hold no looping instance.
	/// </summary>
	private List<VisualStatusEffect> visualStatusEffects = new List<VisualStatusEffect>();
	/// <summary>
	/// One-shot instances, cleaned up by playback state rather than by effect removal.
	/// </summary>
	private List<GameObject> particleSystems = new List<GameObject>();
	private Transform wobbleHolder;
	private PieceInternalAssets pieceInternalAssets;

	public void OnAssembled(BoardPieceContext context)
	{
		
	}

	public void Init(BoardPieceContext context)
	{
		wobbleHolder = context.wobbleHolder.transform;
		pieceInternalAssets = context.pieceInternalAssets;
	}

	public void OnStatusEffectCycleUpdated(StatusEffectViewModel model, int currentIndex)
	{

	}

	public void UpdateDuration(StatusEffectViewModel model, VisualStatusEffectData lastUpdatedEffect)
	{
	}

	/// <summary>
	/// Effects without particles and types already tracked are ignored. The duplicate check returns
	/// inside the same loop that looks for stealth, so a duplicate never reaches the hiding step.
	/// </summary>
	public void AddEffect(StatusEffectViewModel model, VisualStatusEffectData lastAddedEffect)
	{
		bool stealthed = false;
		if(lastAddedEffect == null || !lastAddedEffect.HasParticleEffect) {
			return;
		}
		
		for(int i = 0; i < visualStatusEffects.Count; ++i) {
			if(visualStatusEffects[i].type == DataKeys.EffectStateType.PVPStealthed) {
				stealthed = true;
			}
			if(visualStatusEffects[i].type == lastAddedEffect.effect) {
				return;
			}
		}

		if(lastAddedEffect.effect == DataKeys.EffectStateType.PVPStealthed) {
			stealthed = true;
		}
		
		visualStatusEffects.Add(GetVisualStatusEffect(lastAddedEffect.effect));
		
		// When stealth is present, whether old or just added, every looping instance except
		// stealth's own is deactivated, including the one just added.
		if (stealthed) {
			for(int i = 0; i < visualStatusEffects.Count; ++i) {
				if(visualStatusEffects[i].type != DataKeys.EffectStateType.PVPStealthed && visualStatusEffects[i].loopingParticleSystem != null) {
					visualStatusEffects[i].loopingParticleSystem.SetActive(false);
				}
			}
		}
	}

	public void RemoveEffect(StatusEffectViewModel model, VisualStatusEffectData lastRemovedEffect)
	{
		if(lastRemovedEffect == null || !lastRemovedEffect.HasParticleEffect) {
			return;
		}
		// Removing stealth reactivates every remaining looping instance. The loop runs backwards
		// so RemoveAt does not skip entries.
		bool fadingCloaked = lastRemovedEffect.effect == DataKeys.EffectStateType.PVPStealthed;
		
		for(int i = visualStatusEffects.Count - 1; i >= 0; --i) {
			if (fadingCloaked && visualStatusEffects[i].loopingParticleSystem != null) {
				visualStatusEffects[i].loopingParticleSystem.SetActive(true);
			}
			if(visualStatusEffects[i].type == lastRemovedEffect.effect) {
				RemoveStatusEffect(visualStatusEffects[i]);
				visualStatusEffects.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// First drops entries whose type the model no longer holds, then adds an entry for each
	/// particle effect in the model that is not tracked yet.
	/// </summary>
	public void SyncEffects(StatusEffectViewModel model)
	{
		for(int eff = visualStatusEffects.Count - 1; eff >= 0; --eff) {
			if(model.DontContainEffect(visualStatusEffects[eff].type)) {
				RemoveStatusEffect(visualStatusEffects[eff]);
				visualStatusEffects.RemoveAt(eff);
			}
		}

		for(int effect = 0; effect < model.EffectCount; effect++) {
			if(model.GetEffectAt(effect).HasParticleEffect) {
				DataKeys.EffectStateType newEffect = model.GetEffectAt(effect).effect;
				if(!StateIsActive(newEffect)) { // new vfx!
					visualStatusEffects.Add(GetVisualStatusEffect(newEffect));
				}
			}
		}
	}

	private bool StateIsActive(DataKeys.EffectStateType effect)
	{
		for(int i = 0; i < visualStatusEffects.Count; ++i) {
			if(visualStatusEffects[i].type == effect) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns false as soon as the entry's type appears in the array, and true otherwise,
	/// including for an empty array.
	/// </summary>
	private bool StateIsNotPresent(VisualStatusEffect visualStatus, DataKeys.EffectStateType[] states)
	{
		for(int i = 0; i < states.Length; ++i) {
			if(states[i] == visualStatus.type) {
				return false;
			}
		}

		return true;
	}

	private void RemoveStatusEffect(VisualStatusEffect eff)
	{
		if(eff.loopingParticleSystem != null) {
			Destroy(eff.loopingParticleSystem);
		}
	}

	/// <summary>
	/// Without a config, this logs an error and returns an entry with no instance. The type is
	/// still tracked as active, so it is not retried. A vfxId of None likewise yields no instance.
	/// </summary>
	private VisualStatusEffect GetVisualStatusEffect(DataKeys.EffectStateType type) {
		VisualStatusEffect newVisualStatusEffect = new VisualStatusEffect();

		newVisualStatusEffect.type = type;
		var matchingEffectConfig = EffectConfig.Instance.GetEffectConfig(type);
		if(matchingEffectConfig == null) {
			Debug.LogError("PrefabRegistry doesn't contain an effect config for " + type.ToString());
			return newVisualStatusEffect;
		}
		
		if(matchingEffectConfig.vfxId != DataKeys.VFXId.None) {
			var particleParent = wobbleHolder;

			// Falls back to the wobble holder when there are no internal assets; otherwise the
			// config's anchor picks the parent.
			if(pieceInternalAssets != null) {
				var attachmentPoint = matchingEffectConfig.particleAnchor;
				
				particleParent = pieceInternalAssets.GetParticleHolderFromAnchor(attachmentPoint);
			}

			var particle = Instantiate(VFXRegistry.Instance.GetVFX(matchingEffectConfig.vfxId), particleParent);
			var particleSystems = particle.GetComponentsInChildren<ParticleSystem>();
			bool isLooping = false;
			for(int i = 0, count = particleSystems.Length; i < count; ++i) {
				particleSystems[i].Play();
				// A ring buffer counts as looping so it is not destroyed. Ringbuffer is still multi burst
				if(!isLooping && (particleSystems[i].main.loop || (particleSystems[i].main.ringBufferMode != ParticleSystemRingBufferMode.Disabled))) {
					isLooping = true;
				}
			}

			if (isLooping) {
				newVisualStatusEffect.loopingParticleSystem = particle;
			} else {
				this.particleSystems.Add(particle);
			}
		}

		return newVisualStatusEffect;
	}

	private void Update()
	{
		RemoveParticleSystemsNotPlaying();
	}

	/// <summary>
	/// Swap-remove: a finished entry is replaced by the last one, the list shrinks, and i steps
	/// back so the moved entry is checked. With 3 entries and entry 0 finished, entry 2 moves to 0,
	/// index 2 is removed, max becomes 2, and i restarts at 0.
	/// </summary>
	private void RemoveParticleSystemsNotPlaying()
	{
		for(int i = 0, max = particleSystems.Count; i < max; ++i) {
			var particleSystems = this.particleSystems[i].GetComponentsInChildren<ParticleSystem>();
			int j = 0;
			int childCount = particleSystems.Length;
			// Stops at the first child that is still playing; j reaching childCount means none is
			// playing, which also holds for zero children.
			for(; j < childCount && !particleSystems[j].isPlaying; ++j);
			if(j == childCount) {
				Destroy(this.particleSystems[i]);
				this.particleSystems[i--] = this.particleSystems[max = max - 1];
				this.particleSystems.RemoveAt(max);
			}
		}
	}
	

	/// <summary>
	/// A struct, so list reads return copies; entries are only read after adding, never modified in
	/// place.
	/// </summary>
	private struct VisualStatusEffect {
		public DataKeys.EffectStateType type;
		public GameObject loopingParticleSystem;
	}
}
}
}
