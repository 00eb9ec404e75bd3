/*
 * Holds one painting tool's setup and its runtime state: scene references, color-pick ray length,
 * input, haptic, animation and audio settings, and fields set while playing. SetupData builds the
 * three rate limiters from the configured intervals, and it has to run before they are used.
 * OnColorPicked forwards to onColorSelected; PaletteToolHandler calls it when the tool's ray picks
 * a new palette color.
 */
using System;
using InspectorToolkit;
using UnityEngine;
using UnityEngine.Serialization;
using Bowser.Core;

namespace Bowser.PaintingRoom
{
	public class ToolData : TableSlotObject, IColorChangeable, LocalPlayer.IHandOverrideController
	{
		[NonSerialized] public Action<PaintingToolData, byte> debugChangeColor;
        [NonSerialized] public Action<bool> OnInputActiveStateChanged;

		[Header("References")]
		public Transform raycastOrigin;
		public Renderer[] colorTintedRenderers;
		public GameObject inputActiveEffect;
		public Collider tipCollider;

		/// <summary>
		/// Ray length from raycastOrigin that PaletteToolHandler casts each frame to pick colors
		/// and press palette buttons, in world units.
		/// </summary>
		public float colorPickerRaycastLength = 0.023f;

		[Header("Input")]
		[FormerlySerializedAs("requiresInputToPaint")] public bool requiresInputToActivate = false;

		[Header("Haptics")]
		public bool triggerHapticsOnContact = false;
		[ConditionalField("triggerHapticsOnContact", false)] public float contactHapticsAmplitude = 0.1f;
		[ConditionalField("triggerHapticsOnContact", false)] public float contactHapticsDuration = 0.2f;
		[ConditionalField("triggerHapticsOnContact", false)] public float contactHapticsRateLimit = 1.0f;
		public bool triggerHapticsOnPushThrough = false;
		[ConditionalField("triggerHapticsOnPushThrough", false)] public float pushThroughHapticsAmplitude = 0.4f;
		[ConditionalField("triggerHapticsOnPushThrough", false)] public float pushThroughHapticsDuration = 0.2f;
		[ConditionalField("triggerHapticsOnContact", false)] public float pushThroughHapticsRateLimit = 1.0f;
		
		[Header("Animation")]
		public HandPoseDefinition blendHandPose;
		public Animator toolAnimator;
		public bool animateOnTriggerInput = false;

		[Header("Audio")]
		public AudioFeedbackType audioFeedbackType = AudioFeedbackType.None;
        public bool triggerAudioOnContact = false;
        [ConditionalField("triggerAudioOnContact", false)] public float contactAudioRateLimit = 1;

		/// <summary>
		/// Not serialized and null until SetupData creates them.
		/// </summary>
		[NonSerialized] public TimeIntervalLimit contactHapticsLimit;
		[NonSerialized] public TimeIntervalLimit pushThroughHapticsLimit;
		[NonSerialized] public TimeIntervalLimit contactAudioLimit;

		[NonSerialized] public int toolBlendGrabAnimationHash;

		public enum AudioFeedbackType {
			None,
			Brush,
			AirBrush,
			EyeDropper
		}
		[NonSerialized] public Action onColorSelected;
		[NonSerialized] public bool inputIsActive;
		[NonSerialized] public int slot;
		[NonSerialized] public LocalPlayer localPlayer;
		/// <summary>
		/// Hand holding the tool; PaletteToolHandler uses the left pointer for LeftHand and the
		/// right pointer for any other value.
		/// </summary>
		[NonSerialized] public RGXR_Device grabDevice;

		public Renderer[] GetColorTintedRenderers() => colorTintedRenderers;
		public int GetSlotIndex() => slot;

		/// <summary>
		/// Virtual so subclasses can add setup; each limiter gets its matching rate-limit field.
		/// </summary>
		public virtual void SetupData() 
		{
			contactHapticsLimit = new TimeIntervalLimit(contactHapticsRateLimit);
			pushThroughHapticsLimit = new TimeIntervalLimit(pushThroughHapticsRateLimit);
			contactAudioLimit = new TimeIntervalLimit(contactAudioRateLimit);
		}

		public void OnColorPicked()
		{
			// Does nothing when no listener is attached.
			onColorSelected?.Invoke();
		}
	}
}
