/*
 * Shows a player's health bar: a fill and value/max text for health, unit icons for normal, magic
 * and bark armor, and separate element groups for the alive, downed and dead states. Each public
 * setter compares against the last value it displayed and returns early when nothing changed. The
 * three armor setters share UpdateArmoredState, which picks backgrounds, overlays, the fill tint
 * and the text gradient from all three cached armor values together. The result for one armor type
 * therefore depends on the values last given to the other two. UpdatePosition shifts the bar
 * horizontally when a normal armor bar is shown while alive.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class NonVrPlayerHealthBar : MonoBehaviour
    {
        
        private static readonly Color UnarmoredHealthFillImageTint = Color.white;

        [Header("Contextual Groups")]
        [SerializeField] private Transform healthBarPivot;
        [SerializeField] private GameObject aliveHealthBarElements;
        [SerializeField] private GameObject aliveIndependentElements;
        [SerializeField] private GameObject downedElements;
        [SerializeField] private GameObject deadElements;

        [Header("General Elements")]
        [SerializeField] private Image healthFillImage;
        [SerializeField] private TMP_Text healthNumbersText;
        [SerializeField] private GameObject unarmoredBackground;
        [Tooltip("CURRENTLY UNUSED")]
        [SerializeField] private Color defaultBarImageTint;

        [Header("Normal Armor Elements")]
        [SerializeField] private GameObject armorGoneBackground;
        [SerializeField] private GameObject armorRemainingBackground;
        [SerializeField] private GameObject[] armorUnits;
        [SerializeField] private Color armorGradientTop;
        [SerializeField] private Color armorGradientBottom;
        [SerializeField] private Color armoredHealthFillImageTint;
        [Tooltip("CURRENTLY UNUSED")]
        [SerializeField] private Color armorRemainingBarImageTint;
        [Tooltip("CURRENTLY UNUSED")]
        [SerializeField] private Color armorGoneBarImageTint;

        [Header("Magic Armor Elements")]
        [SerializeField] private GameObject magicArmorBackground;
        [SerializeField] private GameObject magicAndNormalArmorBackground;
        [SerializeField] private GameObject magicArmorOverlay;
        [SerializeField] private GameObject[] magicArmorUnits;
        [SerializeField] private Color magicArmorGradientTop;
        [SerializeField] private Color magicArmorGradientBottom;
        [Tooltip("CURRENTLY UNUSED")]
        [SerializeField] private Color magicArmorBarImageTint;

        [Header("Bark Armor Elements")]
        [SerializeField] private GameObject barkArmorBackground;
        [SerializeField] private GameObject barkArmorOverlay;
        [SerializeField] private NonVrBarkArmorUnit[] barkArmorUnits;
        [SerializeField] private Color barkArmorGradientTop;
        [SerializeField] private Color barkArmorGradientBottom;
        
        [Header("Experience Elements")]
        public NonVrFillableMeterMinionExperience minionExperienceMeter;
        
        /// <summary>
        /// Pivot x read in Awake; the unshifted position used whenever no normal armor bar is shown
        /// or the player is not alive.
        /// </summary>
        private float defaultHealthBarPositionX;
        /// <summary>
        /// Default x plus the offset from SetArmorOffset; it stays 0 until that method is called.
        /// </summary>
        private float armorPositionX;
        /// <summary>
        /// Last values shown, compared in the setters to skip redundant updates.
        /// </summary>
        private Ratio healthDisplay;
        private Ratio armorDisplay;
        private Ratio magicArmorDisplay;
        private Ratio barkArmorDisplay;
        private NonVrHealthBarState healthBarStateDisplay;
        
        private void Awake()
        {
            defaultHealthBarPositionX = healthBarPivot.localPosition.x;
            // The (-1,-1) sentinel makes the armor setter calls below compare unequal to the
            // cache, so each runs once and lays out its units and the backgrounds.
            armorDisplay = new Ratio(-1, -1);
            magicArmorDisplay = new Ratio(-1, -1);
            barkArmorDisplay = new Ratio(-1, -1);

            SetArmor(default);
            SetMagicArmor(default);
            SetBarkArmor(default);
        }

        public void SetArmorOffset(float offset)
        {
            // For example, a default x of 10 and an offset of -4 give 6, which applies only while
            // the shift condition in UpdatePosition holds.
            armorPositionX = defaultHealthBarPositionX + offset;
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            Vector3 pivotPosition = healthBarPivot.localPosition;
            // The shift depends on both the normal armor max and the alive state, which is why
            // SetArmor and SetHealthBarState both call this.
            pivotPosition.x = armorDisplay.max > 0 && healthBarStateDisplay == NonVrHealthBarState.Alive ? armorPositionX : defaultHealthBarPositionX;
            healthBarPivot.localPosition = pivotPosition;
        }

        public void SetHealthBarState(NonVrHealthBarState healthBarState)
        {
            // The element groups are only toggled on an actual state change.
            if (healthBarState == healthBarStateDisplay)
            {
                return;
            }
                
            bool aliveState = healthBarState == NonVrHealthBarState.Alive;
            aliveHealthBarElements.SetActive(aliveState);
            aliveIndependentElements.SetActive(aliveState);
            downedElements.SetActive(healthBarState == NonVrHealthBarState.Downed);
            deadElements.SetActive(healthBarState == NonVrHealthBarState.Dead);
            

            healthBarStateDisplay = healthBarState;

            UpdatePosition();
        }

        public void SetHealth(Ratio health)
        {
            if (health == healthDisplay)
            {
                return;
            }

            // The float cast avoids integer division: health 3 of 4 gives a fill of 0.75 and the
            // text "3/4".
            healthFillImage.fillAmount = (float)health.value / health.max;
            healthNumbersText.text = $"{health.value}/{health.max}";
            healthDisplay = health;
        }

        public void SetArmor(Ratio armor)
        {
            if (armor == armorDisplay)
            {
                return;
            }

            for (int i = 0, iMax = armorUnits.Length; i < iMax; i++)
            {
                // Shows the first armor.value units, e.g. value 2 with five units activates units
                // 0 and 1; a value of 0 or less hides all of them.
                armorUnits[i].SetActive(i < armor.value);
            }

            armorDisplay = armor;
            UpdateArmoredState();
            // Only normal armor affects the position, so the magic and bark setters skip this
            // step.
            UpdatePosition();
        }

        public void SetMagicArmor(Ratio armor)
        {
            if (armor == magicArmorDisplay)
            {
                return;
            }

            for (int i = 0, iMax = magicArmorUnits.Length; i < iMax; i++)
            {
                magicArmorUnits[i].SetActive(i < armor.value);
            }

            magicArmorDisplay = armor;
            UpdateArmoredState();
        }

        public void SetBarkArmor(Ratio armor)
        {
            if (armor == barkArmorDisplay)
            {
                return;
            }

            for (int i = 0, iMax = barkArmorUnits.Length; i < iMax; i++)
            {
                // The max decides how many bark slots are visible and the value how many of them
                // are filled; with max 3 and value 1, units 0 to 2 show and only unit 0 is filled.
                barkArmorUnits[i].gameObject.SetActive(i < armor.max);
                barkArmorUnits[i].SetFilled(i < armor.value);
            }

            barkArmorDisplay = armor;
            UpdateArmoredState();
        }

        private void UpdateArmoredState()
        {
            // Bar presence follows the armor max and armor presence follows the value, so a bar
            // whose armor is used up shows the armor-gone background.
            bool hasNormalArmorBar = armorDisplay.max > 0;
            bool hasNormalArmor = armorDisplay.value > 0;
            bool hasMagicArmor = magicArmorDisplay.value > 0;
            bool hasBarkArmor = barkArmorDisplay.value > 0;
            bool isArmored = hasNormalArmor || hasMagicArmor || hasBarkArmor;

            if (hasNormalArmorBar)
            {
                unarmoredBackground.SetActive(false);
                armorGoneBackground.SetActive(!hasNormalArmor);
                armorRemainingBackground.SetActive(hasNormalArmor);
                magicArmorBackground.SetActive(false);
                magicAndNormalArmorBackground.SetActive(hasMagicArmor);
            }
            else
            {
                // Without a normal armor bar, the plain background appears only if no armor of any
                // kind remains.
                unarmoredBackground.SetActive(!isArmored);
                armorGoneBackground.SetActive(false);
                armorRemainingBackground.SetActive(false);
                magicArmorBackground.SetActive(hasMagicArmor);
                magicAndNormalArmorBackground.SetActive(false);
            }
            
            // The magic and bark overlays do not depend on the normal bar layout.
            magicArmorOverlay.SetActive(hasMagicArmor);
            barkArmorBackground.SetActive(hasBarkArmor);
            barkArmorOverlay.SetActive(hasBarkArmor);

            if (isArmored)
            {
                healthFillImage.color = armoredHealthFillImageTint;

                // When several kinds of armor are present, magic wins over normal and normal wins
                // over bark.
                if (hasMagicArmor)
                {
                    SetTextGradient(magicArmorGradientTop, magicArmorGradientBottom);
                }
                else if (hasNormalArmor)
                {
                    SetTextGradient(armorGradientTop, armorGradientBottom);
                }
                else if (hasBarkArmor)
                {
                    SetTextGradient(barkArmorGradientTop, barkArmorGradientBottom);
                }

                // Enabled after the gradient is set so the text uses it; it is switched off again
                // when unarmored.
                healthNumbersText.enableVertexGradient = true;
            }
            else
            {
                healthFillImage.color = UnarmoredHealthFillImageTint;
                healthNumbersText.enableVertexGradient = false;
            }
        }

        private void SetTextGradient(Color topColor, Color bottomColor)
        {
            // VertexGradient takes top-left, top-right, bottom-left and bottom-right colours,
            // giving a vertical gradient; ForceMeshUpdate rebuilds the text mesh so the change
            // shows at once.
            healthNumbersText.colorGradient = new VertexGradient(topColor, topColor, bottomColor, bottomColor);
            healthNumbersText.ForceMeshUpdate();
        }
    }
}
