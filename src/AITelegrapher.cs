/*
 * Draws debug arrows showing what each AI-controlled piece plans to do next. Four buttons pick a
 * piece filter and recolour themselves. Update then redraws on an unscaled timer by calling
 * ShowAi, which asks each filtered piece's AI for a plan and turns its move, interact and ability
 * events into arrows. Arrows come from a pool: HideAllArrows returns every shown arrow to the
 * inactive list before each redraw, and ShowArrow reuses those before instantiating new ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;
using System.Linq;
using Prototyping.Gui;

public class AITelegrapher : MonoBehaviour
{
    public Arrow arrowPrefab;
    public float arrowCurveHeight = 1f;
    public float updateInterval;
    public ClickableButton offButton;
    public ClickableButton myTeamButton;
    public ClickableButton enemiesButton;
    public ClickableButton allButton;
    private float timer;
    /// <summary>
    /// Pool of hidden arrows: ShowArrow pops from its end and HideAllArrows refills it. Arrows are
    /// never destroyed, so the pool grows to the largest number drawn in one pass.
    /// </summary>
    private List<Arrow> inactiveArrows = new List<Arrow>();
    private List<Arrow> activeArrows = new List<Arrow>();
    /// <summary>
    /// Chooses which pieces get arrows. It starts as the Off choice, which rejects every piece.
    /// </summary>
    Func<Piece, bool> filter = _ => false;

    Color highlightButtonColor = Color.white;
    Color normalButtonColor = Color.gray;

    public GameContext GameContext { get; set; }

    private void Awake()
    {
        // Awake still runs to the end after deactivation, so the button callbacks are registered
        // either way.
        if (!MotherbrainGlobalVars.IsDebugToolsAllowed)
        {
            gameObject.SetActive(false);
        }

        HighlightButton(offButton);
        offButton.clickCallback += () =>
        {
            filter = _ => false;
            HighlightButton(offButton);
        };
        myTeamButton.clickCallback += () =>
        {
            // The team is looked up on each call, so the filter follows the local player's current
            // team.
            filter = p => p.Team == PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID);
            HighlightButton(myTeamButton);
        };
        enemiesButton.clickCallback += () =>
        {
            filter = p => p.Team != PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID);
            HighlightButton(enemiesButton);

        };
        allButton.clickCallback += () =>
        {
            filter = _ => true;
            HighlightButton(allButton);
        };
    }

    /// <summary>
    /// Gives the chosen button the white tint and the other three gray. Each button needs a
    /// DebugButtonTintColorEffect component.
    /// </summary>
    private void HighlightButton(ClickableButton button)
    {
        offButton.GetComponent<DebugButtonTintColorEffect>().regularColor = offButton == button ? highlightButtonColor : normalButtonColor;
        myTeamButton.GetComponent<DebugButtonTintColorEffect>().regularColor = myTeamButton == button ? highlightButtonColor : normalButtonColor;
        enemiesButton.GetComponent<DebugButtonTintColorEffect>().regularColor = enemiesButton == button ? highlightButtonColor : normalButtonColor;
        allButton.GetComponent<DebugButtonTintColorEffect>().regularColor = allButton == button ? highlightButtonColor : normalButtonColor;
    }

    private void Update()
    {
        if (GameContext == null)
        {
            return;
        }

        // Unscaled time keeps the redraw going when the time scale is zero. The timer starts at
        // zero, so the first frame with a context draws at once; with updateInterval at zero or
        // below, it redraws every frame.
        timer -= Time.unscaledDeltaTime;
        if (timer < 0)
        {
            ShowAi(GameContext);

            timer = updateInterval;
        }
    }

    private void ShowAi(GameContext gameContext)
    {
        HideAllArrows();

        Vector3 pieceYOffset = new Vector3(0, 1.2f, 0);

        foreach (var piece in gameContext.pieceAndTurnController.Pieces(Boardgame.PieceAndTurnController.SearchPiece.All, false))
        {

            if (piece.pieceAI == null || !filter(piece))
            {
                continue;
            }

            // A null plan skips the piece. Each listed event type draws one arrow, and other event
            // types draw none.
            var events = piece.pieceAI.CreatePlan(piece, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.levelManager);

            if (events == null)
            {
                continue;
            }

            // Chains consecutive moves: the first arrow starts 1.2 units above the piece's tile
            // centre, and each later one starts at the previous move's target. Interact and
            // ability events don't update it.
            Vector3? lastPositionForDrawnArrow = null;

            foreach (var e in events)
            {
                if (e is Boardgame.SerializableEvents.SerializableEventMove eventMove)
                {
                    var from = lastPositionForDrawnArrow != null ? lastPositionForDrawnArrow.Value : piece.gridPos.GetWorldCenter(gameContext.boardModel) + pieceYOffset;
                    var to = gameContext.boardModel.GetLocalPosForTile(eventMove.targetTile);

                    lastPositionForDrawnArrow = to;

                    ShowArrow(from, to, Arrow.Type.Green);
                }
                else if (e is Boardgame.SerializableEvents.SerializableEventInteract eventInteract)
                {
                    var from = gameContext.boardModel.GetLocalPosForTile(eventInteract.coordToInteractFrom) + pieceYOffset;
                    var to = gameContext.boardModel.GetLocalPosForTile(eventInteract.targetTile);
                    // Pulls the end 0.1 units back toward the start so the tip stops short of the
                    // target tile's centre. If both points coincide, the normalized vector is zero
                    // and nothing moves.
                    to += (from - to).normalized * 0.1f;

                    ShowArrow(from, to, Arrow.Type.Green);
                }
                else if (e is Boardgame.SerializableEvents.SerializableEventUseAbility eventUseAbility)
                {
                    bool isOffensiveAbility = eventUseAbility.abilityKey == DataKeys.AbilityKey.EnemyMelee
                        || eventUseAbility.abilityKey == DataKeys.AbilityKey.EnemyKnockbackMelee
                        || eventUseAbility.abilityKey == DataKeys.AbilityKey.EnemyArrow
                        || eventUseAbility.abilityKey == DataKeys.AbilityKey.EnemyArrowSnipe;

                    var from = gameContext.boardModel.GetLocalPosForTile(eventUseAbility.coordToInteractFrom) + pieceYOffset;
                    var to = gameContext.boardModel.GetLocalPosForTile(eventUseAbility.targetTile);
                    to += (from - to).normalized * 0.1f;

                    // Offensive abilities are red, all other enemy abilities are blue
                    ShowArrow(from, to, isOffensiveAbility ? Arrow.Type.Red : Arrow.Type.Blue);
                }
            }
        }
    }

    /// <summary>
    /// Reuses the most recently hidden arrow if there is one; otherwise it instantiates one under
    /// this object.
    /// </summary>
    private void ShowArrow(Vector3 from, Vector3 to, Arrow.Type type)
    {
        Arrow arrow = null;

        if (inactiveArrows.Count == 0)
        {
            arrow = Instantiate(arrowPrefab, transform);
        }
        else
        {
            arrow = inactiveArrows[inactiveArrows.Count - 1];
            inactiveArrows.RemoveAt(inactiveArrows.Count - 1);
        }
        activeArrows.Add(arrow);

        arrow.Show(from, to, type, arrowCurveHeight);
    }

    private void HideAllArrows()
    {
        foreach (var arrow in activeArrows)
        {
            arrow.Hide();
        }
        inactiveArrows.AddRange(activeArrows);
        activeArrows.Clear();
    }
}
