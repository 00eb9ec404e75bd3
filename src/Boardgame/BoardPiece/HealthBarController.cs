/*
 * Chooses and updates one of several health bar variants for a piece: default, armored, magic,
 * magic-armored, bark armor and downed. A variant is instantiated from its prefab under this
 * object the first time it is needed and reused after that; switching hides the previous one.
 * PollForChange fetches the piece and compares health, armor, max health, downed, magic armor and
 * bark armor with cached values. If any changed, it updates the cache, re-picks the variant and
 * pushes the values, and returning true makes the owner show the bar for a while. The
 * height-alignment members pass through to the current variant.
 */
using DataKeys;
using Boardgame.Ui;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.BoardPiece
{
    public class HealthBarController : PlayerFacingInfo, IHeightAlignable
    {
        /// <summary>
        /// Starts at -1, so the first poll with a health of 0 or more counts as a change.
        /// </summary>
        int lastHealthValue = -1;
        
        [SerializeField] private HealthBarUIBase defaultHealthBarPrefab;
        [SerializeField] private HealthBarUIBase armoredHealthBarPrefab;
        [SerializeField] private HealthBarUIBase magicArmoredBarPrefab;
        [SerializeField] private HealthBarUIBase magicHealthBarPrefab;
        [SerializeField] private HealthBarUIBase barkArmorHealthBarPrefab;
        [SerializeField] private HealthBarUIBase downedHealthBarPrefab;
        
        private HealthBarUIBase defaultHealthBar;
        private HealthBarUIBase armoredHealthBar;
        private HealthBarUIBase magicArmoredHealthBar;
        private HealthBarUIBase magicHealthBar;
        private HealthBarUIBase downedHealthBar;
        private HealthBarUIBase currentHealthBar;
        private HealthBarUIBase barkArmorHealthBar;
        private IHeightAlignable currentHealthBarHeightAlignable;
        
        private int maxHealth;
        private int maxArmor;
        private int maxMagicArmor;
        private bool isInitialized;
        private int lastArmorValue;
        private int lastMagicArmorValue;
        private int lastBarkArmorValue;
        private int lastBarkArmorMaxValue;
        private bool wasDowned;
        
        /// <summary>
        /// Until a variant is chosen, these fall back to layer 0, height 1 and margin 0.
        /// </summary>
        public int HeightLayer => 
            currentHealthBarHeightAlignable != null ? currentHealthBarHeightAlignable.HeightLayer : 0;
        public float Height => currentHealthBarHeightAlignable != null ? currentHealthBarHeightAlignable.Height : 1;
        public bool IsShowing => gameObject.activeSelf;
        public float BottomMargin => currentHealthBarHeightAlignable != null ? currentHealthBarHeightAlignable.BottomMargin : 0f;
        
        protected override void InitializeView(Boardgame.BoardEntities.Piece piece, PieceAndTurnController pieceAndTurnController)
        {
            PieceConfigData pieceConfig = piece.GetPieceConfig();
            this.maxHealth = pieceConfig.StartHealth;
            this.maxArmor = pieceConfig.StartArmor;
            // Magic armor always has a maximum of 10; callers pass 10 when magic armor is present
            // and 0 when it is not.
            this.maxMagicArmor = 10;
            // We need to figure out which health bar to show for a few special cases
            SwitchHealthBarIfNeeded();
            currentHealthBar.SetupHealthBar(this.maxHealth, this.maxArmor, this.maxMagicArmor);
            this.isInitialized = true;
            return;
        }

        public override bool PollForChange(PieceAndTurnController pieceAndTurnController)
        {
            if (!isInitialized)
            {
                return false;
            }

            // Reports no change when the piece can no longer be found by its id.
            if (!pieceAndTurnController.TryGetPiece(pieceId, out Boardgame.BoardEntities.Piece piece))
            {
                return false;
            }
            
            int newMaxHealth = piece.GetMaxHealth();
            PieceDataUtil.HealthDescr healthDescr = PieceDataUtil.GetHealth(piece);
            // Every compared value matches the cache, so there is nothing to redraw.
            if (healthDescr.health == lastHealthValue &&
                healthDescr.armor == lastArmorValue &&
                newMaxHealth == maxHealth &&
                healthDescr.downed == wasDowned &&
                lastMagicArmorValue == healthDescr.magicArmor &&
                lastBarkArmorValue == healthDescr.barkArmor &&
                lastBarkArmorMaxValue == healthDescr.maxBarkArmor)
            {
                return false;
            }

            lastHealthValue = healthDescr.health;
            lastArmorValue = healthDescr.armor;
            // A downed change returns early and leaves max health, magic armor and bark armor
            // uncached, so the next poll sees those differences and handles them.
            if (wasDowned != healthDescr.downed)
            {
                wasDowned = healthDescr.downed;
                // We need to figure out which health bar to show for a few special cases
                SwitchHealthBarIfNeeded(lastMagicArmorValue);
                currentHealthBar.SetHealth(lastHealthValue, wasDowned, lastArmorValue, lastMagicArmorValue);
                return true;
            }
            
            // Passes the current max armor into GetMaxArmor to get the new value.
            int newArmorValue = piece.GetMaxArmor(maxArmor);
            if (maxHealth != newMaxHealth || maxArmor != newArmorValue)
            {
                maxHealth = newMaxHealth;
                maxArmor = newArmorValue;
                // A changed maximum re-picks the variant and runs setup again, with a magic
                // maximum of 10 only while magic armor is present.
                SwitchHealthBarIfNeeded(lastMagicArmorValue);
                if (lastMagicArmorValue > 0)
                {
                    currentHealthBar.SetupHealthBar(maxHealth, maxArmor, 10);
                }
                else
                {
                    currentHealthBar.SetupHealthBar(maxHealth, maxArmor, 0);
                }
            }

            // We need to figure out which health bar to show for a few special cases
            if (healthDescr.magicArmor > 0 && lastMagicArmorValue == 0 || healthDescr.magicArmor == 0)
            {
                SwitchHealthBarIfNeeded(healthDescr.magicArmor);
            }
            // Cached only after the check above, because that check needs the previous value.
            lastMagicArmorValue = healthDescr.magicArmor;
            
            // Bark armor outranks every other variant in SwitchHealthBarIfNeeded. While it is
            // above 0 the bar is set up with no armor or magic armor; when it drops to 0 those
            // maximums are set up again.
            if (lastBarkArmorValue != healthDescr.barkArmor || lastBarkArmorMaxValue != healthDescr.maxBarkArmor)
            {
                lastBarkArmorValue = healthDescr.barkArmor;
                lastBarkArmorMaxValue = healthDescr.maxBarkArmor;
                SwitchHealthBarIfNeeded(lastMagicArmorValue);
                currentHealthBar.SetBarkArmor(lastBarkArmorValue, lastBarkArmorMaxValue);
                if (lastBarkArmorValue > 0)
                {
                    currentHealthBar.SetupHealthBar(maxHealth, 0, 0); // Setup here to clear out any previous states
                }
                else
                {
                    currentHealthBar.SetupHealthBar(maxHealth, maxArmor, lastMagicArmorValue > 0 ? 10 : 0);
                }
            }
            
            // Every poll that reaches here pushes the latest health, downed state, armor and magic
            // armor.
            currentHealthBar.SetHealth(lastHealthValue, wasDowned, lastArmorValue, lastMagicArmorValue);
            return true;
        }

        /// <summary>
        /// Priority order: bark armor, then downed, then armored (magic-armored when magicArmor
        /// &gt; 0), then default (magic when magicArmor &gt; 0). New bark, downed and magic
        /// variants are set up when created, while armored and default rely on the caller's setup.
        /// </summary>
        private void SwitchHealthBarIfNeeded(int magicArmor = 0)
        {
            if (lastBarkArmorValue > 0)
            {
                if (barkArmorHealthBar == null)
                {
                    barkArmorHealthBar = Instantiate(barkArmorHealthBarPrefab, transform);
                    barkArmorHealthBar.SetupHealthBar(maxHealth, 0, 0);
                    barkArmorHealthBar.SetBarkArmor(lastBarkArmorValue, lastBarkArmorMaxValue);
                }
                SwitchHealthBar(barkArmorHealthBar);
            }
            else if (wasDowned)
            {
                if (downedHealthBar == null)
                {
                    downedHealthBar = Instantiate(downedHealthBarPrefab, transform);
                    downedHealthBar.SetupHealthBar(maxHealth, maxArmor, 0);
                }
                SwitchHealthBar(downedHealthBar);
            }
            else
            {
                if (maxArmor > 0)
                {
                    if (armoredHealthBar == null)
                    {
                        // The armored bar is created even when the magic-armored one is shown, so
                        // it is ready when the magic armor runs out.
                        armoredHealthBar = Instantiate(armoredHealthBarPrefab, transform);
                    }

                    if (magicArmor > 0)
                    {
                        if (magicArmoredHealthBar == null)
                        {
                            magicArmoredHealthBar = Instantiate(magicArmoredBarPrefab, transform);
                            magicArmoredHealthBar.SetupHealthBar(maxHealth, maxArmor, 10);
                        }
                
                        SwitchHealthBar(magicArmoredHealthBar);
                    }
                    else
                    {
                        SwitchHealthBar(armoredHealthBar);
                    }
                }
                else
                {
                    if (defaultHealthBar == null)
                    {
                        defaultHealthBar = Instantiate(defaultHealthBarPrefab, transform);
                    }
                    
                    if (magicArmor > 0)
                    {
                        if (magicHealthBar == null)
                        {
                            magicHealthBar = Instantiate(magicHealthBarPrefab, transform);
                            magicHealthBar.SetupHealthBar(maxHealth, maxArmor, 10);
                        }
                
                        SwitchHealthBar(magicHealthBar);
                    }
                    else
                    {
                        SwitchHealthBar(defaultHealthBar);
                    }
                }
            }
        }

        /// <summary>
        /// Hides the old variant, then caches the new one's IHeightAlignable so the height
        /// properties follow it.
        /// </summary>
        void SwitchHealthBar(HealthBarUIBase newHealthBar)
        {
            if (currentHealthBar != null)
            {
                currentHealthBar.gameObject.SetActive(false);
            }

            currentHealthBarHeightAlignable = newHealthBar.GetComponent<IHeightAlignable>();
            currentHealthBar = newHealthBar;
            currentHealthBar.gameObject.SetActive(true);
        }

        public HealthBarUIBase GetCurrentHealthBarView()
        {
            return currentHealthBar;
        }

        /// <summary>
        /// Does nothing until a variant has been chosen.
        /// </summary>
        public void SetLocalYPos(float yPos)
        {
            if (currentHealthBarHeightAlignable == null)
            {
                return;
            }

            currentHealthBarHeightAlignable.SetLocalYPos(yPos);
            return;
        }
    }
}
