/*
 * Draws a 3D health bar with rows for armor and magic armor points. Initialize finds the child
 * parts by name once and records the prefab's current meshes and colors as the armored set.
 * SetupHealthBar sets the maximums and scales the bar through HealthBarScaler. SetHealth clamps
 * health and redraws the text and remaining-health sprite. Armor decides between the armored and
 * unarmored mesh and color sets, and the swap happens only when the armored state flips.
 */
using TMPro;
using UnityEngine;
using UnityMisc = Fidelity.UnityMisc;

namespace Boardgame.Ui
{
    public class HealthBar3dArmoredMagicUI : HealthBarUIBase
    {
        [SerializeField]
        private HealthBarMeshes unarmoredMeshes;

        [SerializeField]
        private Color unarmoredTextColor;
        /// <summary>
        /// The unarmored remaining-health color is fixed to white, while the unarmored text color
        /// comes from the inspector.
        /// </summary>
        private Color unarmoredHealthColor = Color.white;

        private Color armoredHealthColor;
        private Color armoredTextColor;
        private HealthBarMeshes armoredMeshes;


        private PointUIController armorPointController;
        private PointUIController magicArmorPointController;

        // UI elements.
        private TextMeshPro healthText;
        private Transform remainingHealthTf;
        private SpriteRenderer remainingHealthRenderer;
        private MeshFilter leftMesh;
        private MeshFilter barMesh;
        private MeshFilter rightMesh;
        private MeshFilter arrowMesh;
        private Transform magicArmorTf;

        private int maxHealth;
        private int currentHealth;

        private bool isInitialized = false;
        private bool isArmored;

        private HealthBarScaler scaler;

        /// <summary>
        /// Passed to HealthBarScaler, which uses these steps when scaling the bar for a given max
        /// health.
        /// </summary>
        private static readonly HealthBarStep[] healthBarSteps = new[]
        {
            new HealthBarStep(0, 1.5f),
            new HealthBarStep(10, 3f),
            new HealthBarStep(100, 4.5f)
        };

        [System.Serializable]
        public struct HealthBarMeshes
        {
            public Mesh barMesh;
            public Mesh leftMesh;
            public Mesh rightMesh;
            public Mesh arrowMesh;
        }

        private void Awake()
        {
            Initialize();
        }

        private void Initialize()
        {
            // The guard is needed because both Awake and SetupHealthBar call this method, and
            // SetupHealthBar can run first when the object has not been activated yet.
            if (isInitialized)
            {
                return;
            }

            var leftTf = UnityMisc.Find.ComponentOnChild<Transform>(this, "left");
            var rightTf = UnityMisc.Find.ComponentOnChild<Transform>(this, "right");
            var barTf = UnityMisc.Find.ComponentOnChild<Transform>(this, "bar");

            // Each mesh filter is found under its part's child named "renderer".
            leftMesh = UnityMisc.Find.ComponentOnChild<MeshFilter>(this, leftTf.gameObject, "renderer");
            rightMesh = UnityMisc.Find.ComponentOnChild<MeshFilter>(this, rightTf.gameObject, "renderer");
            barMesh = UnityMisc.Find.ComponentOnChild<MeshFilter>(this, barTf.gameObject, "renderer");
            arrowMesh = UnityMisc.Find.ComponentOnChild<MeshFilter>(this, "arrow");

            magicArmorTf = UnityMisc.Find.ComponentOnChild<Transform>(this, "SongOFResillenceBar");

            armorPointController = UnityMisc.Find.ComponentOnChild<PointUIController>(this, rightTf.gameObject, "armorPoints");
            magicArmorPointController = UnityMisc.Find.ComponentOnChild<PointUIController>(this, magicArmorTf.gameObject, "magicArmorPoints");

            scaler = new HealthBarScaler(barTf, leftTf, rightTf, healthBarSteps);

            healthText = UnityMisc.Find.ComponentOnChild<TextMeshPro>(this, "healthText/text");
            remainingHealthTf = UnityMisc.Find.ComponentOnChild<Transform>(this, "remainingHealthSprite");
            remainingHealthRenderer = remainingHealthTf.GetComponent<SpriteRenderer>();

            // The prefab's starting look is stored as the armored set so that UpdateArmor can
            // restore it later.
            isArmored = true; // Starts armored, as the default values are the armored ones.
            armoredTextColor = healthText.color;
            armoredHealthColor = remainingHealthRenderer.color;

            // Reading MeshFilter.mesh gives each filter its own mesh instance, and those instances
            // are kept as the armored meshes.
            armoredMeshes = new HealthBarMeshes()
            {
                arrowMesh = arrowMesh.mesh,
                barMesh = barMesh.mesh,
                leftMesh = leftMesh.mesh,
                rightMesh = rightMesh.mesh
            };

            isInitialized = true;
        }

        public override void SetHealth(int health, bool isDown = false, int armor = 0, int magicArmor = 0)
        {
            // Health is clamped into 0 to maxHealth; with a max of 10, -3 becomes 0, 12 becomes 10
            // and 7 stays 7.
            if (health < 0)
            {
                currentHealth = 0;
            }
            else
            {
                // Depends on maxHealth from SetupHealthBar. Before setup the max is 0, so any
                // health value is clamped to 0.
                currentHealth = health <= maxHealth ? health : maxHealth;
            }

            UpdateArmor(armor);
            UpdateMagicArmor(magicArmor);

            UpdateHealthText();
            UpdateRenderedHealth();
        }

        public override void SetupHealthBar(int maxHealth, int maxArmor = 0, int maxMagicArmor = 10)
        {
            Initialize();

            // The point rows are sized first, then filled to their maximums.
            armorPointController.SetupPoints(maxArmor);
            magicArmorPointController.SetupPoints(maxMagicArmor);

            UpdateArmor(maxArmor);
            UpdateMagicArmor(maxMagicArmor);

            this.maxHealth = maxHealth < 0 ? 0 : maxHealth;
            this.currentHealth = maxHealth;

            scaler.ScaleHealthBarAccordingToMaxHealth(maxHealth);
            UpdateHealthText();
            UpdateRenderedHealth();
        }

        private void UpdateArmor(int newArmor)
        {
            armorPointController.SetCurrentPoints(newArmor);

            // Any armor above 0 selects the armored set. Comparing with isArmored skips
            // reassigning meshes and colors when nothing has changed.
            bool shouldBeArmored = newArmor > 0;
            if (isArmored == shouldBeArmored)
            {
                return;
            }

            isArmored = shouldBeArmored;
            
            UpdateRenderingMeshes(isArmored ? armoredMeshes : unarmoredMeshes);

            UpdateHealthTextColor(isArmored ? armoredTextColor : unarmoredTextColor);
            UpdateRemainingHealthColor(isArmored ? armoredHealthColor : unarmoredHealthColor);
        }

        private void UpdateMagicArmor(int newArmor)
        {
            magicArmorPointController.SetCurrentPoints(newArmor);
        }

        private void UpdateRemainingHealthColor(Color color)
        {
            remainingHealthRenderer.color = color;
        }

        private void UpdateHealthTextColor(Color color)
        {
            healthText.color = color;
        }
        private void UpdateRenderingMeshes(HealthBarMeshes newMeshes)
        {
            // Assigns sharedMesh so that switching sets does not create more mesh copies.
            barMesh.sharedMesh = newMeshes.barMesh;
            leftMesh.sharedMesh = newMeshes.leftMesh;
            rightMesh.sharedMesh = newMeshes.rightMesh;
            arrowMesh.sharedMesh = newMeshes.arrowMesh;
        }

        private void UpdateRenderedHealth()
        {
            // The scaler derives the sprite width from current and max health and returns the
            // matching local position for that width.
            float healthbarWidth = scaler.CalculateWidthOfRemainingHealthBar(currentHealth, maxHealth);
            remainingHealthRenderer.size = new Vector2(healthbarWidth, remainingHealthRenderer.size.y);

            Vector3 newRemainingHealthPos = scaler.CalculateRemainingHealthBarPosition(healthbarWidth, remainingHealthTf.localPosition);
            remainingHealthTf.localPosition = newRemainingHealthPos;
        }

        private void UpdateHealthText()
        {
            // Shows current over max health, for example "7/10".
            string healthString = string.Format("{0}/{1}", currentHealth, maxHealth);
            healthText.text = healthString;
        }
    }
}
