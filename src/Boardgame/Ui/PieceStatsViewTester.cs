/*
 * Drives a PieceStatsView from inspector values when keys are released. Start builds the ability
 * and VFX registries and initializes AbilityFactory, which ToggleAbilities later uses to look up
 * abilities. Each frame, Update checks four keys: one rebuilds the stats and immunities, one
 * clears them, one toggles the ability list, and one rescales the view's background. The single
 * view model is changed in place and sent to the view again after every change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using DataKeys;
using Fidelity.Localization;
using Fidelity.Singleton;
using Photon.Pun;
using UnityEngine;

namespace Boardgame.Ui
{
    public class PieceStatsViewTester : MonoBehaviour
    {
        public KeyCode addStatKey = KeyCode.Alpha1;
        public KeyCode clearStatsKey = KeyCode.Alpha2;
        public KeyCode toggleAbilitiesKey = KeyCode.Alpha3;
        public KeyCode rescaleBgKey = KeyCode.Alpha4;

        public int attack = 10;
        public int critAttack = 20;
        public int ap = 2;
        public int maxAp = 2;
        [Range(0, 100)]
        public int mana = 50;
        public int movement = 6;

        [SerializeField]
        private PieceStatsView view = null;

        [SerializeField]
        private AbilityList abilityList = null;

        [SerializeField]
        private List<EffectStateType> immunities = new List<EffectStateType>();

        [SerializeField]
        private List<AbilityKey> abilities = new List<AbilityKey>();

        [SerializeField]
        private VFXMappings vfxMappings = null;

        /// <summary>
        /// One model instance is reused for the whole lifetime, so its lists are cleared or
        /// replaced and the model itself is never recreated.
        /// </summary>
        private PieceStatsViewModel viewModel = new PieceStatsViewModel();
        private bool isShowingAbilities = false;

        private void Update()
        {
            if (Input.GetKeyUp(addStatKey))
            {
                AddPieceStatsToViewModel();
                AddImmunities();
                view.UpdateView(viewModel);
            }

            if (Input.GetKeyUp(clearStatsKey))
            {
                viewModel.pieceStats.Clear();
                viewModel.immunities.Clear();
                view.UpdateView(viewModel);
            }

            if (Input.GetKeyUp(toggleAbilitiesKey))
            {
                ToggleAbilities();
                view.UpdateView(viewModel);
            }

            if (Input.GetKeyUp(rescaleBgKey))
            {
                view.RescaleBackground();
            }
        }

        private void Start()
        {
            // The new registry objects are thrown away through the discard, so only their
            // construction matters. It has to happen before ToggleAbilities calls
            // AbilityFactory.TryGetAbility.
            _ = new AbilityRegistry(abilityList);
            _ = new VFXRegistry(vfxMappings);
            AbilityFactory.Init(transform);
        }

        private void AddPieceStatsToViewModel()
        {
            // Clearing first means repeated presses replace the stat labels instead of appending
            // more. Immunities are replaced separately by AddImmunities.
            viewModel.pieceStats.Clear();

            // Attack and crit pass addZeroValue as true, so they are listed even at 0. Card powder
            // (mana) is dropped when it is 0. The order of these calls sets the order of the
            // labels.
            AddStatWithOneValue(Stats.Type.AttackDamage, attack, true);
            AddStatWithOneValue(Stats.Type.CritDamage, critAttack, true);
            AddMoveRange(ap, maxAp);
            AddStatWithCurrentAndMaxValues(Stats.Type.ActionPoints, ap, maxAp);
            AddStatWithOneValue(Stats.Type.CardPowder, mana);
        }

        /// <summary>
        /// Formats the localized pattern for the stat type with one argument. A zero value is
        /// skipped unless addZeroValue is set.
        /// </summary>
        private void AddStatWithOneValue(Stats.Type statType, int value, bool addZeroValue = false)
        {
            if (value == 0 && !addZeroValue)
            {
                return;
            }

            var formatString = StatTypeLocalization.GetLocalizationFor(statType);
            var statLabel = string.Format(formatString, value);
            viewModel.pieceStats.Add(statLabel);
        }

        /// <summary>
        /// Passes current and then max to string.Format, so the localized pattern must use both
        /// placeholders for both numbers to appear.
        /// </summary>
        private void AddStatWithCurrentAndMaxValues(Stats.Type statType, int current, int max)
        {
            var formatString = StatTypeLocalization.GetLocalizationFor(statType);
            var statLabel = string.Format(formatString, current, max);
            viewModel.pieceStats.Add(statLabel);
        }

        /// <summary>
        /// The parameters shadow the fields. Move range is movement times the larger of ap and
        /// maxAp; for example ap 3, maxAp 2 and movement 6 give 3 * 6 = 18. It is listed even when
        /// 0.
        /// </summary>
        private void AddMoveRange(int ap, int maxAp)
        {
            if (ap > maxAp)
            {
                maxAp = ap;
            }

            var moveRange = movement * maxAp;
            AddStatWithOneValue(Stats.Type.MoveRange, moveRange, true);
        }

        private void AddImmunities()
        {
            viewModel.immunities = GetAllImmunitiesAsLocalizedStrings();
        }

        /// <summary>
        /// Builds one localized title per configured immunity and skips titles already added, so
        /// two entries that share a title appear once. An empty list yields an empty list.
        /// </summary>
        private List<string> GetAllImmunitiesAsLocalizedStrings()
        {
            var output = new List<string>();
            var immunityCount = immunities.Count;

            if (immunityCount == 0)
            {
                return output;
            }

            for (var i = 0; i < immunityCount; i++)
            {
                var immunity = StatusEffectsConfig.GetLocalizedTitle(immunities[i]);

                if (output.Contains(immunity))
                {
                    continue;
                }

                output.Add(immunity);
            }

            return output;
        }

        /// <summary>
        /// Each call flips the flag. Turning it on appends one label per ability that
        /// AbilityFactory finds, using the localized title when a key is set and the enum name
        /// otherwise, and skips abilities it cannot find. Turning it off clears the list.
        /// </summary>
        private void ToggleAbilities()
        {
            isShowingAbilities = !isShowingAbilities;
            if (isShowingAbilities)
            {
                for (var i = 0; i < abilities.Count; i++)
                {
                    if (AbilityFactory.TryGetAbility(abilities[i], out var ability))
                    {
                        if (!string.IsNullOrEmpty(ability.titleLocalizedKey))
                        {
                            viewModel.abilities.Add(Localize(ability.titleLocalizedKey));
                            continue;
                        }

                        viewModel.abilities.Add(abilities[i].ToString());
                    }
                }

                return;
            }

            viewModel.abilities.Clear();
        }

        string Localize(string key)
        {
            return Singleton<Locale>.Instance.GetString(key);
        }
    }
}
