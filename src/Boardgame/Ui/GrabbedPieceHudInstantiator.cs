/*
 * Builds a detached, inactive copy of a piece's HUD on demand. Setup stores the piece's network id
 * together with the health-bar, name and turn controllers. Each CloneCurrentHudState call looks
 * the piece up again by id and instantiates status-effect boxes, the health bar and the name under
 * a new root; non-interactable pieces also get a stats panel. AddPieceStatsToViewModel and its
 * helpers fill the panel's shared view model with localized stat lines, colorized modifiers,
 * scaled card powder, immunities and abilities. Setup must run before cloning, and the caller owns
 * and destroys the returned root.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Fidelity.Localization;
using Prototyping;
using static Boardgame.BoardEntities.Stats;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;

namespace Boardgame.Ui
{
    /// <summary>
    /// Instantiates an hud when BoardInteractionManager tells it to.
    /// To use:
    /// 1. Clone the current state to a GameObject for your own manual manipulation.
    ///        => var clone = instantiator.CloneCurrentHudState();
    /// 2. Move the clone.
    /// 3. (Yourself) Destroy the clone when the operation is complete.
    /// </summary>
    public class GrabbedPieceHudInstantiator : MonoBehaviour
    {
        [SerializeField]
        private StatusEffectInfoBoxesView statusEffectInfoBoxesViewPrefab;

        [SerializeField]
        private PieceStatsView pieceStatsViewPrefab;

        /// <summary>
        /// A single instance is reused across clones and exposed through GetPieceStatsViewModel.
        /// AddPieceStatsToViewModel clears pieceStats before each rebuild.
        /// </summary>
        private PieceStatsViewModel pieceStatsViewModel = new PieceStatsViewModel();

        private PieceConfigData pieceConfig;

        private StatusEffectsController statusEffectsController;
        private HealthBarController healthBarController;
        private IPieceNameController pieceNameController;
        private PieceAndTurnController pieceAndTurnController;

        /// <summary>
        /// Converts the powder bar value to a displayed integer; for example, a bar value of 0.456
        /// is shown as floor(45.6) = 45.
        /// </summary>
        private const int manaScaler = 100;
        private const float hudHeightAdjustment = 2;

        //
        // The HUD can be freely rearranged between cloning, therefore we cannot use the position
        // in world as a reliable coordinate of the piece.
        //
        private bool isFirstTimeCloning;
        /// <summary>
        /// The piece is kept by network id, not by reference, and is resolved through
        /// pieceAndTurnController on every access.
        /// </summary>
        private int pieceId;

        public Piece MyPiece
        {
            get
            {
                // Callers such as CloneCurrentHudState and PieceExist treat a null result as the
                // piece no longer existing.
                Piece p = null;
                pieceAndTurnController.TryGetPiece(pieceId, out p, PieceAndTurnController.SearchPiece.All);
                return p;
            }
        }

        public void Setup(Piece piece, HealthBarController healthBarController, IPieceNameController pieceNameController, PieceAndTurnController pieceAndTurnController)
        {
            // Setup must run before any clone or property access, because MyPiece dereferences
            // pieceAndTurnController and the stats helpers read pieceConfig.
            this.pieceId = piece.networkID;
            this.pieceAndTurnController = pieceAndTurnController;
            pieceConfig = piece.GetPieceConfig();
            this.healthBarController = healthBarController;
            this.pieceNameController = pieceNameController;

            // Resetting this flag makes the next clone fetch the status effects controller from
            // the piece again.
            isFirstTimeCloning = true;
        }

        public GameObject CloneCurrentHudState()
        {
            // The root starts at this component's world position, and
            // AdjustHudHeightToAbovePieceAnimator may raise it.
            var hudRoot = new GameObject("HudElements");
            hudRoot.transform.position = transform.position;

            //
            // Disable this while building.
            //
            hudRoot.SetActive(false);

            Piece piece = MyPiece;
            if (piece == null)
            {
                // If the piece is gone, the caller still receives an empty, inactive root and must
                // destroy it.
                return hudRoot;
            }

            AdjustHudHeightToAbovePieceAnimator(piece, hudRoot.transform);


            //
            // First time only.
            //
            if (isFirstTimeCloning)
            {
                // The controller is fetched only on the first clone after Setup. Later clones
                // reuse the cached reference, even when it is null.
                statusEffectsController = piece.GetStatusEffectsController();
            }

            isFirstTimeCloning = false;

            //
            // Every time.
            //
            if (statusEffectsController != null)
            {
                // Info boxes are created only when at least one visible effect exists, and they
                // are shown already expanded.
                List<VisualStatusEffectData> statusEffects = statusEffectsController.GetVisibleStatusEffects();
                if (statusEffects.Count > 0)
                {
                    var statusEffectInfoBox = GameObject.Instantiate(statusEffectInfoBoxesViewPrefab, hudRoot.transform);
                    statusEffectInfoBox.ShowInfoBoxes(statusEffects);
                    statusEffectInfoBox.ExpandInfoBoxes();
                }
            }

            if (healthBarController != null)
            {
                // Copies the live health bar view in its current state, so the clone keeps the
                // values it showed at cloning time.
                var clone = GameObject.Instantiate(healthBarController.GetCurrentHealthBarView().gameObject, hudRoot.transform);
                clone.transform.localPosition = transform.localPosition;
            }


            // Kept so it can be handed to GrabbedPieceHudController below; it stays null when
            // there is no name controller.
            GameObject cloneName = null;
            if (pieceNameController != null)
            {
                cloneName = GameObject.Instantiate(pieceNameController.GetNameView().gameObject, hudRoot.transform);
            }

            // The stats panel and its controller are added only for pieces that are not
            // interactable.
            if (!piece.IsInteractable())
            {
                AddPieceStatsToViewModel();
                var pieceStatsViewClone = GameObject.Instantiate(pieceStatsViewPrefab, hudRoot.transform);

                pieceStatsViewClone.UpdateView(pieceStatsViewModel);

                var grabbedPieceHudController = hudRoot.AddComponent<GrabbedPieceHudController>();
                grabbedPieceHudController.Initialize(pieceStatsViewClone, cloneName);
            }

            return hudRoot;
        }

        /// <summary>
        /// Offsets the hud so it gets displayed above the piece.
        /// </summary>
        private void AdjustHudHeightToAbovePieceAnimator(Piece piece, Transform hudTransform)
        {
            var pieceAssets = piece.GetPieceInternalAssets();
            if (pieceAssets == null)
            {
                return;
            }

            // Uses Unity's object truthiness, so a destroyed animator counts as missing.
            var pieceAnimatorTransform = pieceAssets.pieceAnimator ? pieceAssets.pieceAnimator.transform : null;

            //
            // Only adjust the hud height if the animator transform is above the hud (can happen for big pieces).
            //
            if (pieceAnimatorTransform != null && pieceAnimatorTransform.position.y > hudTransform.position.y)
            {
                // Sets the height to the animator's world height plus 2; with HUD at y=1 and
                // animator at y=3, the HUD ends at y=5.
                var hudPosition = hudTransform.position;
                hudPosition.y = pieceAnimatorTransform.position.y + hudHeightAdjustment;
                hudTransform.position = hudPosition;
            }
        }

        private void AddPieceStatsToViewModel()
        {
            // Only pieceStats is cleared here. Immunities and abilities are rewritten only by the
            // branches below that call AddImmunities and AddAbilities.
            pieceStatsViewModel.pieceStats.Clear();

            var piece = MyPiece;
            var attackBoost         = piece.GetStat(Stats.Type.Strength);
            // Warlock minions add a level-based boost to base attack damage; every other piece
            // adds 0.
            var minionAttackBoost   = piece.boardPieceId == DataKeys.BoardPieceId.WarlockMinion ? Damage.GetMinionLevelAttackBoostFromPiece(piece) : 0;
            // Strength is shown as the modifier on both attack and crit damage, and attack damage
            // is listed even when it is 0.
            AddStatWithOneValue(Stats.Type.AttackDamage, piece.GetStat(Stats.Type.AttackDamage) + minionAttackBoost, attackBoost, true);
            AddStatWithOneValue(Stats.Type.CritDamage, piece.GetStat(Stats.Type.CritDamage), attackBoost);

            var moveRangeBoost      = piece.GetStat(Stats.Type.MoveRange);
            var movementBoost       = piece.GetStat(Stats.Type.Speed);

            // Move range is listed even when it is 0, with speed shown as its modifier.
            AddStatWithOneValue(Stats.Type.MoveRange, moveRangeBoost, movementBoost, true);
            var ap = piece.GetActionPoints();
            var maxAp = piece.ActionPointsPerTurn;
            // Players show current and max action points and card powder, and immunities only in
            // PVP. Creatures show immunities and abilities. Other pieces get only the damage and
            // move lines.
            if (piece.IsPlayer())
            {
                AddStatWithCurrentAndMaxValues(Stats.Type.ActionPoints, ap, maxAp);
                AddMana();
                if(GameHub.GetGameMode== GameHub.GameMode.PVP)
                {
                    AddImmunities();
                }
            }
            else if(piece.IsCreature())
            {
                AddImmunities();
                AddAbilities();
            }
        }

        private void AddStatWithOneValue(Stats.Type statType, int value, int modifier = 0, bool addZeroValue = false)
        {
            // A stat is skipped when both value and modifier are 0, unless addZeroValue is set.
            if (value == 0 && modifier == 0 && !addZeroValue)
                return;

            // Crit damage of 0 is always hidden, even when it has a nonzero modifier or
            // addZeroValue is set.
            if(value == 0 && statType == Stats.Type.CritDamage)
            {
                return;
            }

            var locStr = StatTypeLocalization.GetLocalizationFor(statType);
            string valueStr = value.ToString();

            // The modifier is appended in the bonus color: value 5 with modifier 2 becomes
            // "5(+2)", and with modifier -3 becomes "5(-3)". The result then fills {0} of the
            // localized template.
            if (modifier > 0)
            {
                valueStr += ColorizeString($"(+{modifier})", CommonRegistry.Instance.colorConfigs.StatBonusColor);
            }
            else if(modifier < 0)
            {
                valueStr += ColorizeString($"(-{-modifier})", CommonRegistry.Instance.colorConfigs.StatBonusColor);
            }

            locStr = string.Format(locStr, valueStr);

            pieceStatsViewModel.pieceStats.Add(locStr);
        }
        private string ColorizeString(string text, Color color)
        {
            // Wraps the text in a rich text color tag using an RGB hex without alpha; for example,
            // pure red gives <color=#FF0000>.
            return "<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + text + "</color>";
        }
        private void AddStatWithCurrentAndMaxValues(Stats.Type statType, int current, int max)
        {
            var locStr = StatTypeLocalization.GetLocalizationFor(statType);
            // Formats the localized template with current as {0} and max as {1}; for example, 3 of
            // 4 action points.
            locStr = string.Format(locStr, current, max);

            pieceStatsViewModel.pieceStats.Add(locStr);
        }

        private void AddMoveRange(int ap, int maxAp)
        {
            // The maximum is raised to the current value when that is higher. With ap 5, maxAp 3
            // and a move range of 2, the displayed value is 2 × 5 = 10.
            if (ap > maxAp)
                maxAp = ap;

            var moveRange = MyPiece.GetMoveRange() * maxAp;

            AddStatWithOneValue(Stats.Type.MoveRange, moveRange, 0, true);
        }

        private void AddMana()
        {
            AddStatWithOneValue(Stats.Type.CardPowder, GetScaledManaAmount(), 0, true);
        }

        private void AddImmunities()
        {
            pieceStatsViewModel.immunities = GetAllImmunitiesAsLocalizedStrings();
        }

        public List<string> GetAllImmunitiesAsLocalizedStrings()
        {
            var returned = new List<string>();

            // Reads from the config captured at Setup, not from the live piece.
            var immunities = pieceConfig.ImmuneToStatusEffects;
            if (immunities == null)
                return returned;

            var numberOfStats = immunities.Length;
            if (numberOfStats == 0)
                return returned;

            for (int i = 0; i < numberOfStats; i++)
            {
                var effect = immunities[i];
                var localizedStatusEffectName = StatusEffectsConfig.GetLocalizedTitle(effect);
                // Repeated effects, or effects that share a localized title, are listed once.
                if (!returned.Contains(localizedStatusEffectName))
                {
                    returned.Add(localizedStatusEffectName);
                }
                
            }

            return returned;
        }

        private int GetScaledManaAmount()
        {
            var manaAmount = pieceAndTurnController.CardPowder.GetPowderBarValue();
            return ScaleManaLevel(manaAmount);
        }

        private int ScaleManaLevel(float manaLevel)
        {
            return (int)Mathf.Floor(manaLevel * manaScaler);
        }

        private void AddAbilities()
        {
            // Abilities the factory cannot resolve are skipped silently. Resolved abilities
            // without a title key are logged and left out.
            pieceStatsViewModel.abilities.Clear();
            var abilityList = pieceConfig.Abilities;
            foreach(var currKey in abilityList)
            {
                Ability collectedAbility;
                if (AbilityFactory.TryGetAbility(currKey, out collectedAbility))
                {
                    if (!string.IsNullOrEmpty(collectedAbility.titleLocalizedKey))
                    {
                        pieceStatsViewModel.abilities.Add(Localize(collectedAbility.titleLocalizedKey));
                    }
                    else
                    {
                        string pieceName = PieceDataUtil.GetLocalizedPieceNameFromConfig(pieceConfig);
                        RG.LogWarn($"Ability {currKey} does not have loc title set, but is displayed in ability list of piece {pieceName}");
                    }
                }
            }
        }

        private string Localize(string key)
        {
            return Locale.Instance.GetString(key);
        }

        public PieceStatsViewModel GetPieceStatsViewModel => pieceStatsViewModel;

        /// <summary>
        /// Resolved live from the piece rather than the cached controller, so it is null once the
        /// piece is gone.
        /// </summary>
        public StatusEffectsController GetStatusEffectsController => MyPiece?.GetStatusEffectsController();

        public HealthBarController GetHealthBarController => healthBarController;

        /// <summary>
        /// Looks the piece up by id again on each read.
        /// </summary>
        public bool PieceExist => MyPiece != null;

        public List<string> GetAbilitiesList(HashSet<DataKeys.AbilityKey> ignore)
        {
            var returned = new List<string>();

            var abilityList = pieceConfig.Abilities;
            foreach (var currKey in abilityList)
            {
                // A null ignore set filters nothing. Names are deduplicated here, which
                // AddAbilities does not do.
                if (ignore == null || !ignore.Contains(currKey))
                {
                    Ability collectedAbility;
                    if (AbilityFactory.TryGetAbility(currKey, out collectedAbility))
                    {
                        if (!string.IsNullOrEmpty(collectedAbility.titleLocalizedKey))
                        {
                            var abilityName = Localize(collectedAbility.titleLocalizedKey);
                            if (!returned.Contains(abilityName))
                            {
                                returned.Add(abilityName);
                            }
                        }
                        else
                        {
                            string pieceName = PieceDataUtil.GetLocalizedPieceNameFromConfig(pieceConfig);
                            RG.LogWarn($"Ability {currKey} does not have loc title set, but is displayed in ability list of piece {pieceName}");
                        }
                    }
                }
            }

            return returned;
        }

        /// <summary>
        /// Use this if you need to access methods on this controller. In other cases use <see cref="PieceNameString"/>. 
        /// Can be null.
        /// </summary>
        public IPieceNameController PieceName => pieceNameController;

        /// <summary>
        /// Used to get name in string format without accessing the controller itself.
        /// </summary>
        public string PieceNameString => pieceNameController == null ? "" : pieceNameController.GetPieceName();

    }

}
