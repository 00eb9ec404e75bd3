/*
 * Makes a bow and its string wobble near full draw: each frame it reads the Pull float from the
 * bow's animator, treats it as zero unless StringGrabbed is set, and writes a scaled value to the
 * wobble shader property on both renderers.
 */
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class BowWobbleEffect : MonoBehaviour
    {
        private string wobbleTension = "_WobbleIntensity";

        public BowData bowdata;
        public Renderer bowRenderer;
        public Renderer bowStringRenderer;

        public float wobbleRange = 0.2f;
        public float wobbleIntensity = 0.1f;

        private readonly int PULL_HASH = UnityEngine.Animator.StringToHash("Pull");
        private readonly int STRING_GRABBED_HASH = UnityEngine.Animator.StringToHash("StringGrabbed");

        void Update()
        {
            float pulledValue = this.bowdata.animator.GetFloat(PULL_HASH);

            if (!this.bowdata.animator.GetBool(STRING_GRABBED_HASH))
            {
                pulledValue = 0;
            }

            if (wobbleRange > 0)
            {
                // Zero until the pull reaches 1 - wobbleRange, then rising to 1 at full pull; with
                // range 0.2, a pull of 0.8 gives 0, 0.9 gives 4.5 - 4 = 0.5, 1 gives 1.
                float wobbleAmount = Mathf.Max(pulledValue / wobbleRange - (1.0f / wobbleRange - 1), 0);

                this.bowRenderer.material.SetFloat(this.wobbleTension, wobbleAmount * wobbleIntensity);
                bowStringRenderer.material.SetFloat(this.wobbleTension, wobbleAmount * wobbleIntensity);
            }
            else
            {
                // A non-positive range would divide by zero above, so the wobble is set to zero.
                this.bowRenderer.material.SetFloat(this.wobbleTension, 0);
                bowStringRenderer.material.SetFloat(this.wobbleTension, 0);
            }
        }
    }
}
