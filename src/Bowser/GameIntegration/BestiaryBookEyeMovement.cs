/*
 * Animates the eyes on the book's skinned mesh. At random intervals it picks new random targets
 * for pupil size and eye offset, and each frame it eases the current values toward those targets.
 * Awake caches the shader property IDs and starts at a first random target. Update picks new
 * targets when an interval ends, and ApplyValues writes the values through a
 * MaterialPropertyBlock, so the shared material itself is left unchanged.
 */
using UnityEngine;

namespace Bowser.GameIntegration
{
	public class BestiaryBookEyeMovement : MonoBehaviour
	{
		public SkinnedMeshRenderer bookRenderer;

		public float moveIntervalMin = 0.3f;
		public float moveIntervalMax = 2;

		public float moveOffsetXMin = -0.03f;
		public float moveOffsetXMax = 0.03f;

		public float moveOffsetYMin = -0.005f;
		public float moveOffsetYMax = 0.02f;

		public float pupilSizeMin = 0.15f;
		public float pupilSizeMax = 0.35f;

		public float animationSpeedMin = 1;
		public float animationSpeedMax = 3;

		private float animationSpeed = 1;

		private float lastMoveTime;
		private float nextMoveTime;

		private MaterialPropertyBlock materialPropertyBlock;

		private int pupilSizeId;
		private int eyeOffsetId;

		private float pupilSize;
		private float targetPupilSize;

		private Vector2 eyeOffset;
		private Vector2 targetEyeOffset;

		private void Awake()
		{
			materialPropertyBlock = new MaterialPropertyBlock();
			pupilSizeId = Shader.PropertyToID("_PupilSize");
			eyeOffsetId = Shader.PropertyToID("_EyeOffset");
			eyeOffset = Vector4.zero;
			UpdateValues();
			pupilSize = targetPupilSize;
			eyeOffset = targetEyeOffset;
		}

		private void Update()
		{
			var time = Time.time;
			if (time > nextMoveTime)
			{
				lastMoveTime = time;
				nextMoveTime = time + Random.Range(moveIntervalMin, moveIntervalMax);
				UpdateValues();
			}

			// The factor is progress through the interval times a random speed, and Lerp clamps it
			// to 1. For example, with an interval from 10 to 11, a time of 10.5 and a speed of 2,
			// the factor is 0.5 * 2 = 1, so the values reach the target halfway through the
			// interval.
			var factor = Mathf.InverseLerp(lastMoveTime, nextMoveTime, time) * animationSpeed;
			pupilSize = Mathf.Lerp(pupilSize, targetPupilSize, factor);
			eyeOffset = Vector2.Lerp(eyeOffset, targetEyeOffset, factor);
			ApplyValues();
		}

		private void UpdateValues()
		{
			targetPupilSize = Random.Range(pupilSizeMin, pupilSizeMax);
			targetEyeOffset.x = Random.Range(moveOffsetXMin, moveOffsetXMax);
			targetEyeOffset.y = Random.Range(moveOffsetYMin, moveOffsetYMax);
			animationSpeed = Random.Range(animationSpeedMin, animationSpeedMax);
		}

		private void ApplyValues()
		{
			// Reads the renderer's current block first so that other per-renderer properties
			// survive the write.
			bookRenderer.GetPropertyBlock(materialPropertyBlock);
			materialPropertyBlock.SetFloat(pupilSizeId, pupilSize);
			materialPropertyBlock.SetVector(eyeOffsetId, eyeOffset);
			bookRenderer.SetPropertyBlock(materialPropertyBlock);
		}
	}
}
