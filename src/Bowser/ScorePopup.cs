/*
 * Floating score text that rises and fades. Play sets the text, position, scale and color,
 * restarts the timer and shows the object. Tick must then be called each frame: it moves the text
 * up by speed per second and drives alpha and scale from the curves until lifeTime runs out, then
 * hides the object.
 */
using Bowser.Core;
using TMPro;
using UnityEngine;

namespace Bowser
{
	public class ScorePopup : MonoBehaviour
	{
        public float lifeTime = 2;
		public float speed = 1;
		public AnimationCurve sizeCurve;
		public AnimationCurve transparencyCurve;
		public TextMeshPro scoreText;
        public FaceLocalPlayer faceLocalPlayer;

        float timer;
        Vector3 baseScale;

        public void Play(string score, Vector3 position, Vector3 scale, Color color)
        {
            scoreText.text = score;

            transform.position = position;
			transform.localScale = scale;
            timer = lifeTime;
            baseScale = scale;
            scoreText.color = color;
            scoreText.alpha = transparencyCurve.Evaluate(0);

            gameObject.SetActive(true);
            faceLocalPlayer.enabled = true;
        }

        public void Hide()
		{
            gameObject.SetActive(false);
        }

		public void Tick()
		{
            timer -= Time.deltaTime;

            transform.Translate(Vector3.up * Time.deltaTime * speed);

            // This value goes from 0 to 1 over lifeTime. With lifeTime 2, after 0.5 s the timer is
            // 1.5 and both curves are read at 0.25.
            float normalizedTime = 1 - (timer / lifeTime);
            scoreText.alpha = transparencyCurve.Evaluate(normalizedTime);
            transform.localScale = baseScale * sizeCurve.Evaluate(normalizedTime);

            if (timer < 0)
			{
                gameObject.SetActive(false);
            }
        }
	}
}
