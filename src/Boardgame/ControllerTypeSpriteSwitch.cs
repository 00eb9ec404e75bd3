/*
 * Swaps a SpriteRenderer's sprite to match the globally connected input controller, using a
 * serialized list of controller-to-sprite settings. Awake finds the renderer, falling back to the
 * SpriteRenderer on this object. During play, each OnEnable compares the connected controller with
 * the last one applied and looks up a new sprite only when it has changed.
 */
namespace Boardgame {
	using System.Collections.Generic;
	using UnityEngine;
	using Prototyping;
	using Boardgame;

	[ExecuteInEditMode]
	public class ControllerTypeSpriteSwitch :MonoBehaviour {
		[Header("If none is assigned will try to fetch it from this object")]
		[SerializeField] SpriteRenderer targetSprite;
		[SerializeField] List<ControllerSpriteSetting> settings;

		/// <summary>
		/// Starts at the enum's default value, so if the connected controller equals that default,
		/// no lookup happens on the first enable. It is updated even when no sprite is found, so
		/// later enables do not retry that controller.
		/// </summary>
		private InputControllerType currentController;

		private void Awake()
		{
			if (targetSprite == null)
			{
				targetSprite = GetComponent<SpriteRenderer>();
				if (targetSprite == null)
					RG.Log($"Unassigned sprite on {gameObject.name}");
			}
		}

		private void OnEnable()
		{
			// ExecuteInEditMode also runs OnEnable in the editor, and the isPlaying check keeps
			// the sprite from being swapped there.
			if (Application.isPlaying && targetSprite != null && currentController != MotherbrainGlobalVars.connectedInputController)
			{
				currentController = MotherbrainGlobalVars.connectedInputController;
				if (GetSprite(currentController, out var sprite))
				{
					targetSprite.sprite = sprite;
				}
			}
		}

		/// <summary>
		/// Returns the first non-null setting whose type matches. If none matches, it logs an
		/// error, outputs null and returns false, and the caller then leaves the current sprite in
		/// place.
		/// </summary>
		private bool GetSprite(InputControllerType controllerType, out Sprite sprite)
		{
			for (int i=0; i<settings.Count; ++i)
			{
				if (settings[i] != null && settings[i].controllerType == controllerType)
				{
					sprite = settings[i].sprite;
					return true;
				}
			}
			RG.LogError($"[ControllerTypeSpriteSwitch] - Missing sprite for {controllerType.ToString()}");
			sprite = null;
			return false;
		}

		[System.Serializable]
		public class ControllerSpriteSetting {
			public InputControllerType controllerType;
			public Sprite sprite;
			public ControllerSpriteSetting(InputControllerType controllerType) { this.controllerType = controllerType; }
		}
    }
}
