using Boardgame.BoardEntities;
using System;
using DataKeys;

public static class VisibilityHelper
{
    /// <summary>
    /// Checks if a piece is visible to a viewer, considering the object's team, status effects
    /// and the viewer's team. Includes support for multi-faction PVP
    /// </summary>
    /// <param name="piece">The piece which we will interact with.</param>
    /// <param name="viewerTeam">Normally this should be the current network player, not the
    /// controlling team.
    /// </param>
    /// <returns>True if visible, False otherwise</returns>
    public static bool IsVisibleByTeamConsideringStatusEffects(this Piece piece, Team viewerTeam)
    {
        // This extension method throws instead of treating a null piece as invisible.
        if (piece == null)
        {
            throw new ArgumentNullException("Piece is null in IsVisibleByTeamConsideringStatusEffects");
        }

        var pieceHasEffectMakingItInvisible = piece.HasAnyEffectState(StatusEffectsConfig.effectsNotVisibleToEnemyTeam);
        var pieceInViewerTeam = piece.Team == viewerTeam;
        var pieceIsRevealed = piece.HasEffectState(EffectStateType.Revealed) || piece.HasEffectState(EffectStateType.PVPRevealed);

        // A piece is hidden only when three things all hold: it belongs to another team, it
        // carries a hiding effect, and it is not Revealed or PVPRevealed.
        return pieceInViewerTeam || pieceIsRevealed || !pieceHasEffectMakingItInvisible;
    }
}
