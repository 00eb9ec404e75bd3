/*
 * Models one timed status effect on a piece, driven by its StatusEffectData config. OnAdded and
 * OnRemoved run the Apply and Dissipate actions unless wasReplaced is set. Each Tick call heals,
 * damages, counts down and decides whether the effect stays. The static pieceAndTurnController,
 * boardModel and overkillController must be assigned before any action runs, since each action
 * looks up the piece through them. ValidateAddStatusEffect settles how a new effect of the same
 * type meets an existing one, and the remaining turns, piece id and health-boost flag round-trip
 * through binary serialization.
 */
using System;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using Prototyping;

namespace Boardgame.BoardEntities
{
    [Serializable]
    public sealed class StatusEffect : IGameStateSerializable
    {
        public enum Action
        {
            Apply,
            Tick,
            Targeted,
            Recover,
            Dissipate
        }

        public enum ReplaceAction
        {
            Nothing,    //This effect didn't affect the other
            Replace,    //This effect should replace the other
            Add,        //This effect should be added to the existing stack. If replace is chosen and Stacks == true, the effect should be added instead.
            Skip        //This effect was skipped.
        }

        public enum TickEval
        {
            Keep,
            Remove
        }

        //Singleton access
        public static PieceAndTurnController pieceAndTurnController;
        public static BoardModel boardModel;
        public static OverkillController overkillController;



        //Private members
        private Types.StatusEffectData config;
        private int durationTurnsLeft;
        /// <summary>
        /// Id of the piece the effect sits on; every action looks the piece up by this id.
        /// </summary>
        private int sourcePieceId;
        /// <summary>
        /// Records whether ApplyHealthBoost has raised max health, so Apply and Dissipate change it
        /// at most once each; it is serialized, so a restored effect keeps this state.
        /// </summary>
        public bool healthBoosted = false;
        private int attackerId;

        private IntPoint2D targetTile;

        private StatusEffect() {}//only used for deserialize

        /// <summary>
        /// Starts with the full configured duration.
        /// </summary>
        public StatusEffect(Types.StatusEffectData config, int sourcePieceId)
        {
            this.config = config;
            this.sourcePieceId = sourcePieceId;
            this.durationTurnsLeft = config.durationTurns;
        }

        public void SetOwner(int sourcePieceId) {
            this.sourcePieceId = sourcePieceId;
        }

        /// <summary>
        /// Used by Clone to keep the remaining turns.
        /// </summary>
        public StatusEffect(Types.StatusEffectData config, int sourcePieceId, int durationTurnsLeft)
        {
            this.config = config;
            this.sourcePieceId = sourcePieceId;
            this.durationTurnsLeft = durationTurnsLeft;
        }

        public DataKeys.EffectStateType effectStateType => config.effectStateType;
        public bool Stacks => config.stacks;
        public StatusEffectsConfig.TickWhen TickWhen => config.tickWhen;
        public int DurationTurnsLeft => durationTurnsLeft;
        public int DurationTurns => config.durationTurns;

        public void SetDurationTurnsLeft(int turnsLeft) => durationTurnsLeft = turnsLeft;

        internal void StartAction(Action action)
        {
            Piece owner = null;
            pieceAndTurnController.TryGetPiece(sourcePieceId, out owner);
            // 0 when there is no owner; otherwise the lower grid corner weighted by 7 and 3, e.g.
            // (2,5) gives 14 + 15 = 29, which is passed to the audio calls.
            int tileHash = owner == null ? 0 : owner.gridPos.min.x * 7 + owner.gridPos.min.y * 3;


            switch (action)
            {
                case Action.Apply:
                    if (owner != null) {
                        ApplyHealthBoost();
                        MotherbrainAudio.OnStatusEffectGained(effectStateType, owner, tileHash);
                        StatusEffectDissipateHelper.CheckCorruptionGain(owner, effectStateType);
                    }
                    break;
                case Action.Dissipate:
                    if (owner != null) {
                        MotherbrainAudio.OnStatusEffectLost(effectStateType, owner, tileHash);
                        RemoveHealthBoost();
                        StatusEffectDissipateHelper.CheckCorruptionRemoval(owner, effectStateType);
                        StatusEffectDissipateHelper.ApplyAfterDissipate(config.applyAfterDissipate, owner, pieceAndTurnController);
                    }
                    break;
                case Action.Tick:
                    // Heal and damage run before the countdown, so KillAfterExpire sees the
                    // decremented count: with 1 turn left, a killOnExpire effect sets health to 0
                    // on this tick. These steps run even when TryGetPiece found no owner.
                    ApplyHeal();
                    ApplyDamage();
                    CountDownDuration();
                    KillAfterExpire();           

                    if (owner != null) {
                        MotherbrainAudio.OnStatusEffectTick(effectStateType, owner, tileHash);
                    }

                    break;
            }
        }

        private void KillAfterExpire() {
            if (config.killOnExpire) {
                if (durationTurnsLeft <= 0) {
                    Piece owner = pieceAndTurnController.GetPiece(sourcePieceId);
                    if (owner != null) {
                        owner.SetStatBaseValue(Stats.Type.Health, 0);
                    }
                }
            }
        }

        private void ApplyHeal()
        {
            if (config.healPerTurn > 0)
            {
                Piece owner = pieceAndTurnController.GetPiece(sourcePieceId);
                owner.effectSink.Heal(config.healPerTurn);
                Notification.ShowHeal(owner, owner.GameObject, config.healPerTurn);
            }
        }

        /// <summary>
        /// With max 10, health 6 and boost 3, max becomes 13 and health 9; max is read and written
        /// unscaled, while health is written through the scaled setter.
        /// </summary>
        private void ApplyHealthBoost()
        {
            if (config.healthBoost > 0)
            {
                Piece owner = pieceAndTurnController.GetPiece(sourcePieceId);
                if (healthBoosted == false)
                {
                    owner.effectSink.TryGetStatMaxUnscaled(Stats.Type.Health, out int healthMax, -1);
                    owner.effectSink.TryGetStat(Stats.Type.Health, out int health, -1);

                    owner.effectSink.TrySetStatMaxValue(Stats.Type.Health, healthMax + config.healthBoost);
                    owner.effectSink.TrySetStatScaled(Stats.Type.Health, health + config.healthBoost);
                    healthBoosted = true;
                }
            }
        }

        private void RemoveHealthBoost()
        {
            if (config.healthBoost > 0)
            {
                Piece owner = pieceAndTurnController.GetPiece(sourcePieceId);
                if (healthBoosted == true)
                {

                    owner.effectSink.TryGetStatMaxUnscaled(Stats.Type.Health, out int healthMax, -1);
                    owner.effectSink.TryGetStat(Stats.Type.Health, out int health, -1);

                    // Only the max is lowered; current health is left as it is.
                    owner.effectSink.TrySetStatMaxValue(Stats.Type.Health, healthMax - config.healthBoost);

                    healthBoosted = false;
                }
            }
        }

        private void ApplyDamage()
        {
            if (config.damagePerTurn > 0)
            {
                Piece owner = pieceAndTurnController.GetPiece(sourcePieceId);
                // EncasedInFire damage carries the Poison tag; other effects deal untagged damage.
                var damageTag = (effectStateType == DataKeys.EffectStateType.EncasedInFire) ? new[] { DataKeys.DamageTag.Poison } : new DataKeys.DamageTag[] { };

                // The piece is damaged by its own effect, at its own lower grid corner.
                Abilities.Damage.DealDamage(
                    owner, 
                    new Abilities.Damage(config.damagePerTurn, damageTag),
                    owner.gridPos.min, 
                    pieceAndTurnController,
                    boardModel, 
                    overkillController,
                    null,
                    false
                );
            }
        }

        private void CountDownDuration()
        {
            durationTurnsLeft--;
        }

        public ReplaceAction ValidateAddStatusEffect(StatusEffect otherEffect)
        {
            // Equality compares effect type only, so source, duration and boost state are ignored:
            // an existing effect with 2 turns left meeting a new one with 3 returns Replace, and
            // meeting one with 2 returns Skip.
            if (Equals(otherEffect))
            {
                if (config.stacks)
                {

                    return ReplaceAction.Add;
                }

                //This effect didn't stack.
                //Let the new effect replace the existing effect if the new effect has a longer duration.
                if (durationTurnsLeft < otherEffect.durationTurnsLeft)
                {
                    return ReplaceAction.Replace;
                }

                //Otherwise, skip this effect altogether (leaving the otherEffect in place)
                return ReplaceAction.Skip;
            }

            return ReplaceAction.Nothing;
        }

        public TickEval Tick()
        {
            StartAction(Action.Tick);
            // Runs after the countdown, so a fire casing that reached 0 while on a gas tile is
            // reset to 1 and reported as Keep; KillAfterExpire has already seen the 0 by then.
            if (effectStateType == DataKeys.EffectStateType.EncasedInFire && durationTurnsLeft <= 0)
            {
                //Fire casing status effect lasts as long as the gas tile is there
                Piece owner = pieceAndTurnController.GetPiece(sourcePieceId);
                if (owner != null && boardModel.ContainsLayer(TileEffect.Gas, owner.gridPos))
                {
                    durationTurnsLeft = 1;
                }
            }
            // Torch effects queue a fog update on every tick unless one is already queued, so
            // several torches in one turn request only one update.
            if (effectStateType ==  DataKeys.EffectStateType.Torch)
            {
                var seq = SerializableEventQueue.GetInstance();
                if (!seq.HasEventType(SerializableEvent.Type.UpdateFog))
                    seq.SendEventRequest(new SerializableEventUpdateFog());
            }
            else if (effectStateType == DataKeys.EffectStateType.TorchPlayer)
            {
                var seq = SerializableEventQueue.GetInstance();
                if (!seq.HasEventType(SerializableEvent.Type.UpdateFog))
                    seq.SendEventRequest(new SerializableEventUpdateFog());
            }

            // A count of 2 before Tick ends at 1 and returns Keep; a count of 1 ends at 0 and
            // returns Remove.
            if (durationTurnsLeft > 0)
            {
                return TickEval.Keep;
            }
            return TickEval.Remove;
        }

        /// <summary>
        /// With wasReplaced set, Apply is skipped, so a replacing effect neither re-applies the
        /// health boost nor triggers gain audio.
        /// </summary>
        public void OnAdded(bool wasReplaced = false)
        {
            if (!wasReplaced)
            {
                StartAction(Action.Apply);
            }
        }

        /// <summary>
        /// With wasReplaced set, Dissipate is skipped, so the boost removal, loss audio and
        /// after-dissipate effects do not run.
        /// </summary>
        public void OnRemoved(bool wasReplaced = false)
        {
            if (!wasReplaced)
            {
                StartAction(Action.Dissipate);
            }
        }

        /// <summary>
        /// Writes type, remaining turns, piece id and the boost flag; config is not written and is
        /// rebuilt from the type on load.
        /// </summary>
        public void SerializeTo(GameStateBinaryWriter binaryWriter)
        {
            binaryWriter.Write((int)effectStateType);
            binaryWriter.Write(durationTurnsLeft);
            binaryWriter.Write(sourcePieceId);
            binaryWriter.Write(healthBoosted);
        }

        public static StatusEffect Deserialize(System.IO.BinaryReader reader, int pieceId = -1)
        {
            var statusEffectType = (DataKeys.EffectStateType)reader.ReadInt32();
            var se = new StatusEffect();
            se.config = StatusEffectsConfig.GetConfigFor(statusEffectType);
            se.durationTurnsLeft = reader.ReadInt32();
            int piece = reader.ReadInt32();
            // A pieceId other than -1 overrides the stored id, binding the restored effect to the
            // given piece.
            se.sourcePieceId = (pieceId == - 1) ? piece :  pieceId; 
            se.healthBoosted = reader.ReadBoolean();
            return se;
        }

        public bool Equals(StatusEffect other)
        {
            return other != null && other.config.effectStateType == config.effectStateType;
        }

        public override string ToString()
        {
            return $"StatusEffect ('{config.effectStateType.ToString()}', timeLeft: {durationTurnsLeft}, onPiece: {sourcePieceId})";
        }

        /// <summary>
        /// Copies config, piece id and remaining turns; healthBoosted is not copied and starts
        /// false.
        /// </summary>
        public StatusEffect Clone()
        {
            return new StatusEffect(config, sourcePieceId, durationTurnsLeft);
        }
    }
}
