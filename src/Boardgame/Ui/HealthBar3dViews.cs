/*
 * Drives three 3D health-bar variants built from named child objects. Initialize finds the
 * children once and builds a HealthBarScaler from the bar's ends and the step table.
 * SetupHealthBar sets the maximum, sizes the bar for it and fills it; SetHealth afterwards changes
 * only the current value. Both end in UpdateRenderedHealth, which rewrites the text and resizes
 * and moves the remaining-health sprite. The armored and magic subclasses extend Initialize to
 * find one point controller each, and they forward the armor or magic armor value to it after the
 * base update.
 */
using TMPro;
using UnityEngine;
using UnityMisc = Fidelity.UnityMisc;

namespace Boardgame.Ui
{
    /// <summary>
    /// Plain 3D health bar of the hand menu: a three-part bar that grows with max health, a fill for
    /// the remaining health and a "current/max" text. Health is clamped to 0 through max.
    /// </summary>
    public class HealthBar3dUI : HealthBarUIBase
    {
        /// <summary>
        /// The table is shared by every instance and handed to HealthBarScaler, which sizes the bar
        /// from the maximum health using these steps.
        /// </summary>
        private static readonly HealthBarStep[] healthBarSteps = new[]
        {
            new HealthBarStep(0, 1.5f),
            new HealthBarStep(10, 3f),
            new HealthBarStep(100, 4.5f)
        };

        private TextMeshPro healthText;
        private Transform remainingHealthTf;
        private SpriteRenderer remainingHealthRenderer;
        private HealthBarScaler scaler;

        private int maxHealth;
        private int currentHealth;
        /// <summary>
        /// Set at the end of Initialize, so later calls return early.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Set during Initialize. HealthBar3dArmoredUI looks for its armor points with it, so it
        /// holds a value only after base.Initialize has run.
        /// </summary>
        protected Transform RightTf { get; private set; }

        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Guarded so SetupHealthBar can run before Awake without finding children twice.
        /// </summary>
        protected virtual void Initialize()
        {
            if (isInitialized)
            {
                return;
            }

            // Children are found by path: the object needs left, right, bar, healthText/text and
            // remainingHealthSprite, and the last must carry the SpriteRenderer that later updates
            // resize.
            var leftTf = UnityMisc.Find.ComponentOnChild<Transform>(this, "left");
            RightTf = UnityMisc.Find.ComponentOnChild<Transform>(this, "right");
            var barTf = UnityMisc.Find.ComponentOnChild<Transform>(this, "bar");
            scaler = new HealthBarScaler(barTf, leftTf, RightTf, healthBarSteps);

            healthText = UnityMisc.Find.ComponentOnChild<TextMeshPro>(this, "healthText/text");
            remainingHealthTf = UnityMisc.Find.ComponentOnChild<Transform>(this, "remainingHealthSprite");
            remainingHealthRenderer = remainingHealthTf.GetComponent<SpriteRenderer>();

            isInitialized = true;
        }

        public override void SetupHealthBar(int maxHealth, int maxArmor = 0, int maxMagicArmor = 0)
        {
            // Calling Initialize here as well as in Awake lets the bar be set up before Awake has
            // run; the guard makes the second call do nothing.
            Initialize();
            // A negative maximum is treated as 0, and the bar starts full, so SetupHealthBar(20)
            // shows 20/20.
            this.maxHealth = maxHealth < 0 ? 0 : maxHealth;
            currentHealth = this.maxHealth;
            scaler.ScaleHealthBarAccordingToMaxHealth(this.maxHealth);
            UpdateRenderedHealth();
        }

        public override void SetHealth(int health, bool isDown = false, int armor = 0, int magicArmor = 0)
        {
            // Health is clamped to 0..maxHealth: with a maximum of 10, 15 shows 10/10 and -3 shows
            // 0/10. Before any SetupHealthBar maxHealth is 0, so every value shows 0/0. Awake or
            // SetupHealthBar must have run first, since the text and sprite are only found in
            // Initialize.
            currentHealth = Mathf.Clamp(health, 0, maxHealth);
            UpdateRenderedHealth();
        }

        private void UpdateRenderedHealth()
        {
            // The text is written first, then the fill. The scaler's width sets the sprite's drawn
            // width while its height stays as it was.
            healthText.text = string.Format("{0}/{1}", currentHealth, maxHealth);

            float width = scaler.CalculateWidthOfRemainingHealthBar(currentHealth, maxHealth);
            remainingHealthRenderer.size = new Vector2(width, remainingHealthRenderer.size.y);
            // The new position is derived from the width and the old position, so it has to follow
            // the size change in the same update.
            remainingHealthTf.localPosition = scaler.CalculateRemainingHealthBarPosition(width, remainingHealthTf.localPosition);
        }
    }

    /// <summary>
    /// 3D health bar of the hand menu that also shows armor points.
    /// </summary>
    public class HealthBar3dArmoredUI : HealthBar3dUI
    {
        private PointUIController armorPointController;

        protected override void Initialize()
        {
            // base.Initialize must run first because RightTf is only set there. The null check
            // keeps the search from repeating when Initialize runs from both Awake and
            // SetupHealthBar.
            base.Initialize();
            if (armorPointController == null)
            {
                // The armorPoints path is passed together with the right end's object, so this
                // lookup depends on RightTf being set.
                armorPointController = UnityMisc.Find.ComponentOnChild<PointUIController>(this, RightTf.gameObject, "armorPoints");
            }
        }

        public override void SetupHealthBar(int maxHealth, int maxArmor = 0, int maxMagicArmor = 0)
        {
            // Armor starts full like health: maxArmor is both the number of points set up and the
            // current value.
            base.SetupHealthBar(maxHealth, maxArmor, maxMagicArmor);
            armorPointController.SetupPoints(maxArmor);
            armorPointController.SetCurrentPoints(maxArmor);
        }

        public override void SetHealth(int health, bool isDown = false, int armor = 0, int magicArmor = 0)
        {
            // armor is forwarded unchanged, because the base method clamps only health.
            base.SetHealth(health, isDown, armor, magicArmor);
            armorPointController.SetCurrentPoints(armor);
        }
    }

    /// <summary>
    /// 3D health bar of the hand menu that also shows magic armor points.
    /// </summary>
    public class HealthBarMagic3dUI : HealthBar3dUI
    {
        private PointUIController magicArmorPointController;

        protected override void Initialize()
        {
            // base.Initialize runs first so the health bar parts exist, and the null check stops a
            // second search when Initialize is called again from SetupHealthBar.
            base.Initialize();
            if (magicArmorPointController == null)
            {
                var magicArmorTf = UnityMisc.Find.ComponentOnChild<Transform>(this, "SongOFResillenceBar");
                // The magicArmorPoints path is passed together with the SongOFResillenceBar
                // child's object, which therefore has to exist.
                magicArmorPointController = UnityMisc.Find.ComponentOnChild<PointUIController>(this, magicArmorTf.gameObject, "magicArmorPoints");
            }
        }

        public override void SetupHealthBar(int maxHealth, int maxArmor = 0, int maxMagicArmor = 0)
        {
            base.SetupHealthBar(maxHealth, maxArmor, maxMagicArmor);
            // Magic armor starts full at maxMagicArmor, the same way health does.
            magicArmorPointController.SetupPoints(maxMagicArmor);
            magicArmorPointController.SetCurrentPoints(maxMagicArmor);
        }

        public override void SetHealth(int health, bool isDown = false, int armor = 0, int magicArmor = 0)
        {
            base.SetHealth(health, isDown, armor, magicArmor);
            // magicArmor is forwarded unchanged after the base updates health.
            magicArmorPointController.SetCurrentPoints(magicArmor);
        }
    }
}
