using System.IO;
using Boardgame.BoardEntities;
using GameData = Data.GameData;
using Steamworks;

// HOW TO USE:
// if card power is altered, instantiate card powder the gamestate will call serialize
namespace Boardgame
{
    public class CardPowder : IGameStateSerializable
    {
        private readonly PieceAndTurnController pieceAndTurnController;

        public delegate void PowderChangedCallback(float value);
        public event PowderChangedCallback OnPowderChanged;
        
        private float cardPowder;
        private float unsyncedCardPowder;
        private bool _needsSync;

        // default values
        private float _defaultGain = 1.0f;
        private float _extraGain = 2f;
        private float _gainMultiplier = 1.0f;

        
        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="pieceAndTurnController"></param>
        public CardPowder(PieceAndTurnController pieceAndTurnController)
        {
            this.pieceAndTurnController = pieceAndTurnController;
        }

        /// <summary>
        /// Adds power, but not long term.
        ///
        /// If unsynced card power is added, a call to SyncCardPower must occur.
        /// </summary>
        /// <param name="change">The amount of power to add to unsyncedCardPower.</param>
        private void AddUnsyncedCardPowder(float change)
        {
            // Zero changes are dropped so they never raise the sync flag, and in PVP mode the
            // meter never grows from gameplay events.
            if (change == 0 || GameHub.GetGameMode == GameHub.GameMode.PVP) return;

            unsyncedCardPowder += change;
            // Only unsyncedCardPowder grows here; cardPowder changes only through SetSyncedValue,
            // Deserialize, Reset or SubtractPowderFromNumCards.
            _needsSync = true;
        }

        /// <summary>
        /// Fewer players earn more per event, e.g. with a base gain of 10, one player gets 28, two
        /// get 13.5, three get 12 and four or more get 10, all times the gain multiplier.
        /// </summary>
        private float GetPowderScale(int numPlayers)
        {
            if (numPlayers <= 1)
            {
                return 2.8f * _gainMultiplier;
            }

            if (numPlayers == 2)
            {
                return 1.35f * _gainMultiplier;
            }

            if (numPlayers == 3)
            {
                return 1.2f * _gainMultiplier;
            }
            
            return 1.0f * _gainMultiplier;
        }
        
        // On Event Functions
       
        public void OnEnterNewLevel()
        {
            // Entering a level queues two cards' worth of energy.
            AddUnsyncedCardPowder(GameData.AIDirectorConfig.CardEnergy_EnergyRequiredToGetNewCard * 2);
        }

        public void OnPlayerUsedActionPoint()
        {
            AddUnsyncedCardPowder(GameData.AIDirectorConfig.CardEnergy_EnergyToGetFromUsingAP);
        }

        public void OnPlayerDealtDamage(int damage, int numPlayers, float overkillMultiplier)
        {
            // Scale gain for amount of players
            AddUnsyncedCardPowder(GameData.AIDirectorConfig.CardEnergy_EnergyToGetFromDealingDamage 
                                  * GetPowderScale(numPlayers) 
                                  * overkillMultiplier);
        }

        public void OnEnemyKilled(int numPlayers, Piece p)
        {
            // A kill counts as direct only when the recorded killer can be found and is a player;
            // a KillerPhotonID of -1 or an unknown id counts as indirect.
            bool directKill = false;

            // Check Killer's Faction
            if (p.KillerPhotonID != -1)
            {
                Piece searchPiece = null;
                pieceAndTurnController.TryGetPiece(p.KillerPhotonID, out searchPiece);
                directKill = searchPiece != null && searchPiece.IsPlayer();
            }

            float energyToAdd = (directKill
                ? GameData.AIDirectorConfig.CardEnergy_EnergyToGetFromDirectKill
                : GameData.AIDirectorConfig.CardEnergy_EnergyToGetFromIndirectKill) * GetPowderScale(numPlayers);

            AddUnsyncedCardPowder(energyToAdd);
        }

        public void FillEnergyBar()
        {
            AddUnsyncedCardPowder(GameData.AIDirectorConfig.CardEnergy_EnergyRequiredToGetNewCard);
        }

        public void OnTrashedCard(float cardEnergy, int numPlayers)
        {
            AddUnsyncedCardPowder(cardEnergy * GetPowderScale(numPlayers));
        }

        /// <summary>
        ///     Subtract powder from playerCards.NumCards * Config_EnergyRequiredToGetNewCard
        /// </summary>
        /// <param name="numCards">The amount of cards the player at the time of subtracting.</param>
        public void SubtractPowderFromNumCards(int numCards)
        {
            // This can drive cardPowder below zero, and unsynced gain is left untouched.
            cardPowder -= numCards * global::Data.GameData.AIDirectorConfig.CardEnergy_EnergyRequiredToGetNewCard;
            DispatchPowderValueUpdate();
        }
        
        public bool NeedsSync => _needsSync;

        public void ClearNeedSync()
        {
            _needsSync = false;
        }

        /// <summary>
        /// Returns cardPower + unsyncedCardPower. 
        /// For use in UI and such. 
        /// </summary>
        /// <returns>The sum of cardPower and syncedCardPower.</returns>
        public float GetTotalUnsyncedValue()
        {
            // This sum can run ahead of the synced value shown by GetPowderBarValue until the next
            // sync.
            return cardPowder + unsyncedCardPowder;
        }
        
        /// <summary>
        /// GainExtra refers to a gain of 200%
        /// </summary>
        /// <param name="gainExtra"></param>
        public void SetGainMultiplier(bool gainExtra)
        {
            // Switches between the fixed gains of 1.0 and 2.0; it never stacks.
            _gainMultiplier = gainExtra ? _extraGain : _defaultGain;
        }

        public void Reset(bool needsSync)
        {
            // With needsSync the values are zeroed silently and flagged for sync, without raising
            // OnPowderChanged.
            if (needsSync)
            {
                cardPowder = 0;
                unsyncedCardPowder = 0;
                _needsSync = true;
            }
            else
            {
                SetSyncedValue(0);
            }
        }

        /// <summary>
        /// Applying an authoritative value discards all pending unsynced gain.
        /// </summary>
        public void SetSyncedValue(float value)
        {
            cardPowder = value;
            unsyncedCardPowder = 0;
            _needsSync = false;
            DispatchPowderValueUpdate();
        }

        private void DispatchPowderValueUpdate()
        {
            OnPowderChanged?.Invoke(GetPowderBarValue());
        }

        /// <summary>
        ///     Get percentage for slider
        /// </summary>
        /// <returns></returns>
        public float GetPowderBarValue()
        {
            // The result is a fraction of one card, e.g. 150 powder with 100 per card gives 1.5,
            // so it can exceed 1.
            return cardPowder / global::Data.GameData.AIDirectorConfig.CardEnergy_EnergyRequiredToGetNewCard;
        }

        /// <summary>
        ///     Get impact of trashed card on the shared powder bar
        /// </summary>
        /// <param name="cardEnergy">The cards energy</param>
        /// <param name="numPlayers">The number of players in the game</param>
        /// <returns></returns>
        public float GetPowderIncreaseValueFromTrashedCard(float cardEnergy, int numPlayers)
        {
            // Same scale as GetPowderBarValue, so a preview can be added directly to the bar
            // value.
            return cardEnergy * GetPowderScale(numPlayers) / GameData.AIDirectorConfig.CardEnergy_EnergyRequiredToGetNewCard;
        }
        
        public void SerializeTo(GameStateBinaryWriter writer)
        {
            // Only the synced value is written; pending unsynced gain is not part of the game
            // state.
            writer.Write(cardPowder);
        }
        

        public void Deserialize(BinaryReader reader)
        {
            cardPowder = reader.ReadSingle();
            // Reading state does not raise OnPowderChanged, so listeners keep the old bar value
            // until the next dispatch.
            _needsSync = false;
        }
    }
}
