/*
 * Upgrades a SaveGameV1 into this type. It copies each game, level, player, monster, hub and
 * powder field across, then renames the ability key on every player card through a fixed lookup
 * table. The return value comes from the base UpgradeSave, called after the renames.
 */
using System;
using System.Collections.Generic;
using Boardgame;
using UnityEngine;

[Serializable]
public class SaveGameV2 : Boardgame.SaveGameV1
{
    public override int Version => 1;

    public override BaseSaveGame CreateNewInstance()
    {
        return new SaveGameV2();
    }

    public override bool UpgradeSave(BaseSaveGame saveToUpgrade)
    {
        // Throws InvalidCastException if the save is not a SaveGameV1. A null save gets past the
        // cast but fails on the first field read.
        var saveV1 = (SaveGameV1)saveToUpgrade;

        gameType = saveV1.gameType;
        controlType = saveV1.controlType;

        gameConfig = saveV1.gameConfig;

        currentLevelIndex = saveV1.currentLevelIndex;
        levelSequenceRandomSeed = saveV1.levelSequenceRandomSeed;

        players = saveV1.players;

        allyMonsters = saveV1.allyMonsters;


        gameHubDataV1 = saveV1.gameHubDataV1;
        mySavePlayerId = saveV1.mySavePlayerId;

        cardPowder = saveV1.cardPowder;

        // Renames each card's key in place. No new name is also an old key, so running the
        // conversion twice changes nothing more.
        foreach (var player in players)
        {
            foreach (var card in player.cards)
            {
                card.card = UpgradeSaveGameV1ToV2.ConvertAbilityKeyString(card.card);
            }
        }


        // Receives the original save object, and its result becomes this method's result.
        return base.UpgradeSave(saveToUpgrade);
    }

    class UpgradeSaveGameV1ToV2
    {
        /// <summary>
        /// Lookup uses exact, case-sensitive string keys, so "piercingspear" is not renamed while
        /// "PiercingSpear" is.
        /// </summary>
        private static readonly Dictionary<string, string> abilityKeyMap = new Dictionary<string, string>
        {
            {"PiercingSpear", "PiercingThrow"},
            {"NotInUse1", "LetItRain"},
            {"NotInUse4", "RootWall"},
            {"Stealth", "Sneak"},
            {"Heal", "HealingPotion"},
            {"Whirlwind", "WhirlwindAttack"},
            {"Implosion", "Vortex"},
            {"Strength", "StrengthPotion"},
            {"Speed", "SwiftnessPotion"},
            {"Invulnerability", "AdamantPotion"},
            {"HunterArrow", "Arrow"},
            {"MarkOfAvalon", "HuntersMark"},
            {"PoisonGasGrenade", "PoisonBomb"},
            {"Flashbang", "FlashBomb"},
            {"Confuse", "ScrollOfCharm"},
            {"ProximityMine", "BoobyTrap"},
            {"MonsterBait", "Lure"},
            {"MagicWall", "MagicBarrier"},
            {"Exterminate", "HailOfArrows"},
            {"MiniBarricade", "Barricade"},
            {"ScarePowder", "PanicPowder"},
            {"Teleport", "Teleportation"},
            {"SwordOfAvalon", "RepeatingBallista"},
            {"EyeOfAvalon", "DetectEnemies"},
            {"GodsFury", "HeavensFury"},
            {"SodiumHydroxide", "BottleOfLye"},
            {"FreeAP", "OneMoreThing"},
            {"BeaconOfSmite", "TheBehemoth"},
            {"BeaconOfHealing", "HealingWard"},
            {"NaturesCall", "BeastWhisperer"},
            {"TorchLight", "Torch"},
            {"Antidote", "Antitoxin"},
            {"WoodBone", "WoodenBone"},
            {"StrengthenCourage", "CourageShanty"},
            {"NotesOfConfusion", "PiercingVoice"},
            {"Javelin", "SigataurianJavelin"},
            {"Tornado", "HurricaneAnthem"},
        };

        /// <summary>
        /// Returns the mapped name when the key is in the table, otherwise the input unchanged. For
        /// example, "Heal" becomes "HealingPotion" and "Fireball" stays "Fireball". A null key
        /// throws ArgumentNullException from the dictionary lookup.
        /// </summary>
        public static string ConvertAbilityKeyString(string abilityKeyString)
        {
            string outputAbilityKeyString = string.Empty;
            if (abilityKeyMap.TryGetValue(abilityKeyString, out outputAbilityKeyString))
            {
                return outputAbilityKeyString;
            }

            return abilityKeyString;
        }
    }
}
