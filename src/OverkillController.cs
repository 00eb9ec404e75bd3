using System;
using UnityEngine;
using Utils;
using Boardgame;
using Boardgame.BoardPiece;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Sequence;
using DataKeys;

/// <summary>
/// Plays the overkill launch for a defeated piece and wobbles the pieces that are not involved in
/// the damage. Randomness is seeded from board data, so the same tile and identifiers produce the
/// same heights, durations, spin and delays. The launch tweens the piece up, then down, then spins
/// it during the ascent. It also counts piece.OverkillDuration down from the full animation length
/// to zero.
/// </summary>
public class OverkillController : StartupBehaviour
{
    public const float FLIGHT_HEIGHT_MIN = 9f;
    public const float FLIGHT_HEIGHT_MAX = 11f;
    public const int MIN_SPIN_RANGE = 2;
    public const int MAX_SPIN_RANGE = 4;
    public const float PIECE_FLY_UP_ANIM_DURATION_MIN = 1.2f;
    public const float PIECE_FLY_UP_ANIM_DURATION_MAX = 1.6f;
    public const float PIECE_FLY_DOWN_ANIM_DURATION = 0.35f;
    public const float WOBBLE_DELAY_MIN = 0f;
    public const float WOBBLE_DELAY_MAX = 0.3f;
    public const float CARD_POWDER_MULTIPLIER = 3f;
    public override void Init() {
    }

    public override void InternalSetup() {
    }

    public bool IsOverkill(float health, Piece piece)
    {
        return false;
    }

    public void PlayOverkillAnimation(Piece piece)
    {
        // Throws if the piece lacks the override stat. A nonzero value skips the whole animation.
        if (!piece.effectSink.TryGetStat(Stats.Type.OverrideOverkillAnimation, out var statVal))
        {
            throw new Exception("Failed to get override overkill animation flag when attempting to play overkill animation!");
        }
        
        //Check if the overkill animation was superceded by an ability
        if (statVal == 0)
        {
            GameObject pieceGO = piece.GameObject;
            Transform pieceTransform = pieceGO.transform;
            // For example, a tile of (3,5) with networkID 7 gives the seed 3 + 500 + 70000 =
            // 70503.
            int seed = piece.gridPos.min.x + piece.gridPos.min.y * 100 + piece.networkID * 10000;
            IRnd rnd = Rnd.Factory(seed);
            float startY = pieceGO.transform.localPosition.y;
        
            float flightHeight = rnd.Range(FLIGHT_HEIGHT_MIN, FLIGHT_HEIGHT_MAX);
            float flightDuration = rnd.Range(PIECE_FLY_UP_ANIM_DURATION_MIN, PIECE_FLY_UP_ANIM_DURATION_MAX);
        
            MotherbrainAudio.OnPieceOverkillLaunch(piece, rnd.Next());
        
            LeanTween.moveLocalY(pieceGO, startY + flightHeight, flightDuration)
                .setEaseOutCubic()
                .addOnComplete(() => LeanTween.moveLocalY(pieceGO, startY, PIECE_FLY_DOWN_ANIM_DURATION)
                .setEaseInExpo()
                .addOnComplete(() =>
                {
                }));
        
            float lastValue = 0f;
            // The spin is a whole number of turns with a random sign. For example, a range result
            // of 3 and a negative sign gives −1080 degrees.
            int spinYAmount = 360 * rnd.Range(MIN_SPIN_RANGE, MAX_SPIN_RANGE) * (rnd.Range(0f, 1f) > 0.5f ? -1 : 1);
        
            LeanTween.value(pieceGO, 0f, 1f, flightDuration)
                .setOnUpdate((float value) =>
                {
                    // Rotates by the change in eased progress since the last update, so the
                    // increments sum to spinYAmount when the value reaches 1.
                    RotatePieceAroundCenterOfMass(value, pieceTransform, spinYAmount, lastValue);
                    lastValue = value;
                }).setEaseOutCubic();
        
            float deathDuration = flightDuration + PIECE_FLY_DOWN_ANIM_DURATION;
            // For example, a flight of 1.4 s gives 1.75 s. piece.OverkillDuration then falls
            // linearly from 1.75 to 0 over that time.
            LeanTween.value(pieceGO, deathDuration, 0f, deathDuration).setOnUpdate(value =>
            {
                piece.OverkillDuration = value;
            });
        }
    }

    private void RotatePieceAroundCenterOfMass(float value, Transform pieceTransform, float spinY, float lastValue)
    {
        float delta = value - lastValue;
        pieceTransform.Rotate(Vector3.up, spinY * delta);
    }

    public void WobbleBoardpiecesNotInvolvedInDamage(PieceAndTurnController pieceAndTurnController, Piece attacker, Piece defender)
    {
        // The seed is the defender's x plus y times 65536. With no defender the expression is null
        // and falls back to 0.
        IRnd rnd = Utils.Rnd.Factory(defender?.gridPos.min.x + defender?.gridPos.min.y * 65536 ?? default);
        foreach (Piece piece in pieceAndTurnController.Pieces())
        {
            if (piece != attacker && piece != defender)
            {
                // Each bystander gets its own random delay between 0 and 0.3 s, drawn in the order
                // of the Pieces() enumeration.
                var wobbleDelay = rnd.Range(WOBBLE_DELAY_MIN, WOBBLE_DELAY_MAX);
                LeanTween.delayedCall(piece.GameObject, wobbleDelay, () => { piece.AnimateWobble(); });
            }
        }
    }
}
