/*
 * Applies follow-up effects when a status effect dissipates, and moves one action point into or
 * out of a CorruptionAP stat when a player or bot gains or loses CorruptedRage. The gain and
 * removal checks work as a pair: gain sets aside one AP as CorruptionAP 1, and removal gives it
 * back only when exactly that one point is set aside.
 */
using Boardgame;
using Boardgame.BoardEntities;
using DataKeys;

public static class StatusEffectDissipateHelper
{
    public static void ApplyAfterDissipate(EffectStateType applyOnDissipateEffect, Piece piece, PieceAndTurnController pieceAndTurnController)
    {
        // Undefined and None both mean there is no follow-up effect.
        if (applyOnDissipateEffect == EffectStateType.Undefined || applyOnDissipateEffect == EffectStateType.None) { return; }

        piece.EnableEffectState(applyOnDissipateEffect);
        // MinionLevel3 also sets the minion level to 3, beyond enabling the state.
        if(applyOnDissipateEffect == EffectStateType.MinionLevel3)
        {
            MinionHelper.SetMinionLevel(piece, pieceAndTurnController, 3, true);
        }
    }

    public static void CheckCorruptionRemoval(Piece piece, EffectStateType effectStateType)
    {
        if(piece.IsPlayer() || piece.IsBot())
        {
            if(effectStateType == EffectStateType.CorruptedRage)
            {
                piece.effectSink.TryGetStat(Stats.Type.CorruptionAP, out int corruptionAP);
                // Example: AP 2 with CorruptionAP 1 becomes AP 3 with CorruptionAP 0; any other
                // CorruptionAP value leaves both stats unchanged.
                if(corruptionAP == 1)
                {
                    piece.effectSink.TrySetStatBaseValue(Stats.Type.CorruptionAP, 0);
                    piece.effectSink.TryGetStat(Stats.Type.ActionPoints, out int currentAP);
                    currentAP += 1;
                    piece.effectSink.TrySetStatBaseValue(Stats.Type.ActionPoints, currentAP);
                }
            }
        }
    }

    public static void CheckCorruptionGain(Piece piece, EffectStateType effectStateType)
    {
        if (piece.IsPlayer() || piece.IsBot())
        {
            if (effectStateType == EffectStateType.CorruptedRage)
            {
                piece.effectSink.TryGetStat(Stats.Type.ActionPoints, out int actionPoints);
                // With 0 AP nothing is set aside and CorruptionAP is left as it was, so AP never
                // goes negative.
                if(actionPoints > 0)
                {
                    piece.effectSink.TrySetStatBaseValue(Stats.Type.CorruptionAP, 1);
                    piece.effectSink.TrySetStatBaseValue(Stats.Type.ActionPoints, actionPoints - 1);
                }
            }
        }
    }
}
