using UnityEngine;

namespace Boardgame.Ui
{
    /// <summary>
    /// A health bar view: set up once with the maximum values, then fed the current ones.
    /// </summary>
    public abstract class HealthBarUIBase : MonoBehaviour
    {
        protected int barkArmor;
        protected int barkArmorMax;

        public abstract void SetupHealthBar(int maxHealth, int maxArmor = 0, int maxMagicArmor = 0);

        public abstract void SetHealth(int health, bool isDown = false, int armor = 0, int magicArmor = 0);

        /// <summary>
        /// Bars that show bark armor override this to draw it; the others only keep the values.
        /// </summary>
        public virtual void SetBarkArmor(int barkArmor, int barkArmorMax)
        {
            this.barkArmor = barkArmor;
            this.barkArmorMax = barkArmorMax;
        }
    }

    /// <summary>
    /// From this max health on, the bar is drawn this long (in local units).
    /// </summary>
    public readonly struct HealthBarStep
    {
        public readonly int maxHealth;
        public readonly float barSize;

        public HealthBarStep(int maxHealth, float barSize)
        {
            this.maxHealth = maxHealth;
            this.barSize = barSize;
        }
    }

    /// <summary>
    /// Stretches a three-part bar (left cap, middle, right cap) to a length that grows with max health:
    /// the length is interpolated between the steps (given in ascending max health) and held beyond
    /// the last one. The remaining-health fill is measured against that length, anchored left.
    /// </summary>
    public class HealthBarScaler
    {
        private readonly Transform bar;
        private readonly Transform left;
        private readonly Transform right;
        private readonly HealthBarStep[] steps;

        public float BarSize { get; private set; }

        public HealthBarScaler(Transform bar, Transform left, Transform right, HealthBarStep[] steps)
        {
            this.bar = bar;
            this.left = left;
            this.right = right;
            this.steps = steps;
            BarSize = steps.Length > 0 ? steps[0].barSize : 1f;
        }

        public void ScaleHealthBarAccordingToMaxHealth(int maxHealth)
        {
            BarSize = GetBarSize(maxHealth);

            Vector3 scale = bar.localScale;
            scale.x = BarSize;
            bar.localScale = scale;

            float halfSize = BarSize * 0.5f;
            Vector3 leftPos = left.localPosition;
            leftPos.x = bar.localPosition.x - halfSize;
            left.localPosition = leftPos;
            Vector3 rightPos = right.localPosition;
            rightPos.x = bar.localPosition.x + halfSize;
            right.localPosition = rightPos;
        }

        public float CalculateWidthOfRemainingHealthBar(int currentHealth, int maxHealth)
        {
            if (maxHealth <= 0)
            {
                return 0f;
            }
            return BarSize * Mathf.Clamp01((float)currentHealth / maxHealth);
        }

        /// <summary>
        /// Keeps the fill's left edge at the bar's left edge.
        /// </summary>
        public Vector3 CalculateRemainingHealthBarPosition(float remainingWidth, Vector3 currentLocalPosition)
        {
            currentLocalPosition.x = bar.localPosition.x - BarSize * 0.5f + remainingWidth * 0.5f;
            return currentLocalPosition;
        }

        private float GetBarSize(int maxHealth)
        {
            if (steps.Length == 0)
            {
                return 1f;
            }
            if (maxHealth <= steps[0].maxHealth)
            {
                return steps[0].barSize;
            }
            for (int i = 1; i < steps.Length; i++)
            {
                if (maxHealth <= steps[i].maxHealth)
                {
                    HealthBarStep from = steps[i - 1];
                    HealthBarStep to = steps[i];
                    float t = (float)(maxHealth - from.maxHealth) / (to.maxHealth - from.maxHealth);
                    return Mathf.Lerp(from.barSize, to.barSize, t);
                }
            }
            return steps[steps.Length - 1].barSize;
        }
    }
}
