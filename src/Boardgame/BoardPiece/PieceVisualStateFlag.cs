/*
 * Bit flags for piece visual states of interactables, the snake boss, hands and the elven king,
 * including trigger flags; one value may combine several flags.
 */
using System;
using DataKeys;

namespace Boardgame.BoardPiece
{
	/// <summary>
	/// Each member is a distinct single bit from 0 to 21, so combined values stay unambiguous, e.g.
	/// HandOnGround | HandHealPose is 16 + 128 = 144.
	/// </summary>
	[Flags]
	public enum PieceVisualStateFlag
	{
        InteractableDiscovered                        = 1 << 0,
        InteractableInteracted                        = 1 << 1,

        SnakeBossRaisedHead                           = 1 << 2,
        SnakeBossHiding                               = 1 << 3,

        HandOnGround                                  = 1 << 4,
        HandTelegraphSmashPose                        = 1 << 5,
        HandTelegraphChargePose                       = 1 << 6,
        HandHealPose                                  = 1 << 7,

        ElvenKingSitting                              = 1 << 8,
        ElvenKingStanding                             = 1 << 9,

        ElvenKingSittingTeleport                      = 1 << 10,
        ElvenKingTeleportLandingSitting               = 1 << 11,
        ElvenKingStandingTeleportStart                = 1 << 12,
        ElvenKingTeleportLandingStanding              = 1 << 13,
        ElvenKingDowned                               = 1 << 14,

        //Triggers
        ElvenKingShockWave                            = 1 << 15,
        ElvenKingShockWaveTrigger                     = 1 << 16,
        ElvenKingSummonSpellTrigger                   = 1 << 17,
        ElvenKingDirectHandsTrigger                   = 1 << 18,
        ElvenKingStandingDeathBeamTrigger             = 1 << 19,
        ElvenKingDeathFlurrySpellTrigger              = 1 << 20,
        /// <summary>
        /// Bit 21 is the highest in use, so bits 22 to 31 of the int remain free for new flags.
        /// </summary>
        ElvenKingMeleeTrigger                         = 1 << 21
	}
}
