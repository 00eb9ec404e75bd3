/*
 * Keeps five independent tile highlight overlays, each a clone of one registry template made in
 * Init and parented under this object, and reaches them through a singleton Instance. Each Update
 * method builds a tile set from current game state (the active piece's moves, NPC interaction
 * tiles, the boss shockwave area or PVP starting points), passes it to the matching overlay with
 * UpdateHighlights, then calls FadeIn. Init must run before anything else: until then the fields
 * are null, and the static accessors return null while Instance is unset. The remaining methods
 * show, hide, clear or refresh materials across the overlays.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.Ui;
using UnityEngine;

/// <summary>
/// Handles showing where the player can go
/// </summary>
public class TileHighlightController:Boardgame.StartupBehaviour {
	/// <summary>
	/// Set in Init and holds the tileHighlight template that all five overlays are cloned from.
	/// </summary>
	private CommonRegistry registry;

	/// <summary>
	/// Highlight object that can display both
	/// enemy and friendly views
	/// </summary>
	private TileHighlight tileHighlight;
	/// <summary>
	/// Fed by UpdatePlayerMoveOutline with the current piece's reachable tiles.
	/// </summary>
	private TileHighlight playerPieceTurnHighlight;
	private TileHighlight startingPositionHighlight;
	private TileHighlight npcInteractRangeHighLight;
	private TileHighlight elvenKingShockwaveHighLight;
	
	/// <summary>
	/// The null-conditional lets callers reach this before Init without throwing, but they then get
	/// null.
	/// </summary>
	public static TileHighlight TileHighLight => Instance?.tileHighlight;

	/// <summary>
	/// Outline for the active player to know where it
	/// can go
	/// </summary>
	public static TileHighlight PlayerPieceTurnHighlight => Instance?.playerPieceTurnHighlight;

	public static TileHighlight StartingPositionHighlight => Instance?.startingPositionHighlight;

	public static TileHighlight NPCInteractRangeHighLight => Instance?.npcInteractRangeHighLight;

	public static TileHighlight ElvenKingShockwaveHighLight => Instance?.elvenKingShockwaveHighLight;

	/// <summary>
	/// Assigned in Init, so the most recent Init call decides which controller the static accessors
	/// use.
	/// </summary>
	public static TileHighlightController Instance { get; private set; }

	public override void Init() {
		Instance = this;
		registry = CommonRegistry.Instance;
		// Each Instantiate makes its own copy of the template, so every overlay can hold a
		// different tile set and be shown or hidden on its own.
		tileHighlight = Object.Instantiate(registry.tileHighlight, transform);
		playerPieceTurnHighlight = Object.Instantiate(registry.tileHighlight, transform);
		startingPositionHighlight = Object.Instantiate(registry.tileHighlight, transform);
		npcInteractRangeHighLight = Object.Instantiate(registry.tileHighlight, transform);
		elvenKingShockwaveHighLight = Object.Instantiate(registry.tileHighlight, transform);
	}
	
	public override void InternalSetup() {

	}

	public void UpdatePlayerMoveOutline(Piece piece)
	{
		// Any of these conditions clears the outline and returns, so an outline from an earlier
		// state is never left on screen: no piece, zero action points, not this client's turn, or
		// an NPC interaction in progress.
		if (piece == null || piece.GetActionPoints() == 0 || !gameContext.pieceAndTurnController.IsMyTurn() || gameContext.npcController.InteractionActive)
		{
			PlayerPieceTurnHighlight?.Clear();
			return;
		}
		
		var board = gameContext.boardModel;

		// The move set holds the tiles reachable from the piece's grid position within its move
		// range.
		MoveSet moves = board.GetMovesInRange(piece.gridPos, piece.GetMoveRange(), piece);

		PlayerPieceTurnHighlight?.UpdateHighlights(moves, TileHighlight.HighlightType.Friendly, null);
		PlayerPieceTurnHighlight?.FadeIn();
	}

	public void UpdateNPCInteractOutline()
	{
		NPC[] npcs = gameContext.pieceAndTurnController.GetAllNPCs();
		Piece currentPiece = gameContext.pieceAndTurnController.CurrentPiece;

		// Clearing before the early return means the NPC outline disappears whenever it is not
		// this client's turn, no interaction can start, or the current piece is missing or dead.
		npcInteractRangeHighLight.Clear();
		if (!gameContext.pieceAndTurnController.IsMyTurn() || gameContext.npcController.InteractionActive || currentPiece == null || currentPiece.IsDead())
		{
	        return;
		}
		
		List<MoveSet> moveSets = new List<MoveSet>();
		foreach (var npc in npcs)
		{
			// NPCs that return null here add nothing to the highlight.
			var outline = npc.GetInteractionTiles();
			if (outline != null)
			{
				moveSets.Add(outline);
			}
		}
		
		if (moveSets.Count > 0)
		{
			// If no NPC supplied tiles this call is skipped, and the FadeIn below runs on the
			// overlay that was cleared above.
			npcInteractRangeHighLight.UpdateHighlights(moveSets, TileHighlight.HighlightType.NPCInteract, null);
		}
		
        npcInteractRangeHighLight?.FadeIn();
	}

    public void UpdateElvenKingShockwaveHighLight() {
		// Picks the first Boss piece whose id is BossTown and ignores any other bosses.
		Piece[] bossPieceList = gameContext.pieceAndTurnController.GetPieceByType(DataKeys.PieceType.Boss);
		Piece elvenKingBossPiece = null;
		foreach (var bossPiece in bossPieceList)
		{
			if (bossPiece.boardPieceId == DataKeys.BoardPieceId.BossTown)
			{
				elvenKingBossPiece = bossPiece;
				break;
			}
		}
		// Returns without touching the overlay when there is no such boss or it lacks the
		// KingShockwaveCharge state, so an earlier shockwave highlight stays as it was.
		if (elvenKingBossPiece == null || !elvenKingBossPiece.HasEffectState(DataKeys.EffectStateType.KingShockwaveCharge))
		{
			return;
		}
		List<MoveSet> moveSets = new List<MoveSet>();
		// The ability's area of effect is built with the boss's min corner as the target, its
		// whole grid rect as the source, and the boss's own team.
		MoveSet attackMoves = AbilityFactory.GetAbility(DataKeys.AbilityKey.BossShockwave).CreateAreaOfEffect(elvenKingBossPiece.gridPos.min, elvenKingBossPiece.gridPos, gameContext.pieceAndTurnController, gameContext.boardModel, elvenKingBossPiece.Team, false);
		moveSets.Add(attackMoves);

		if (moveSets.Count > 0)
		{
			ElvenKingShockwaveHighLight.UpdateHighlights(moveSets, TileHighlight.HighlightType.ElvenKingShockwave, null);
		}
		
        ElvenKingShockwaveHighLight?.FadeIn();
    }

	public void EnablePVPStartingPositionHighlights(Team team)
	{
		var points = gameContext.levelManager.GetStartingPoints(team);
		// Starts from an empty TileRect, and each starting point is added as a move with value 0.
		MoveSet moveSet = new MoveSet(new TileRect());
		points.ForEach(point => moveSet.AddMove(point, 0));
		StartingPositionHighlight.UpdateHighlights(moveSet, TileHighlight.HighlightType.Friendly, null);
		StartingPositionHighlight.FadeIn();
		// The object is reactivated here because DisablePVPStartPositionHighlights only
		// deactivates it and does not clear its tiles.
		StartingPositionHighlight.gameObject.SetActive(true);
	}

	public void DisablePVPStartPositionHighlights()
	{
 		startingPositionHighlight?.gameObject.SetActive(false);
	}

	public void SetPulsatingPlacingEffect(bool isPulsating)
	{
		startingPositionHighlight.SetPulsatingEffect(isPulsating);
	}

	/// <summary>
	/// When something changes with the tile set, we need to
	/// update our materials 
	/// </summary>
	public void OnTileSetUpdated()
	{
		// Every overlay gets the current board model so its materials match the new tile set.
		tileHighlight?.OnTileSetChanged(gameContext.boardModel);
		startingPositionHighlight?.OnTileSetChanged(gameContext.boardModel);
		playerPieceTurnHighlight?.OnTileSetChanged(gameContext.boardModel);
		npcInteractRangeHighLight?.OnTileSetChanged(gameContext.boardModel);
		elvenKingShockwaveHighLight?.OnTileSetChanged(gameContext.boardModel);
	}

	public void DisablePieceTileHighlights()
	{
		// The starting-position overlay is left active here, while EnableTileHighlights turns on
		// all five, including it.
		tileHighlight.gameObject.SetActive(false);
		playerPieceTurnHighlight.gameObject.SetActive(false);
		npcInteractRangeHighLight.gameObject.SetActive(false);
		elvenKingShockwaveHighLight.gameObject.SetActive(false);
	}
	
	public void EnableTileHighlights()
	{
		tileHighlight.gameObject.SetActive(true);
		playerPieceTurnHighlight.gameObject.SetActive(true);
		startingPositionHighlight.gameObject.SetActive(true);
		npcInteractRangeHighLight.gameObject.SetActive(true);
		elvenKingShockwaveHighLight.gameObject.SetActive(true);
	}

	public void ClearAllHighlights()
	{
		// There are no null checks here, so this requires Init to have run.
		tileHighlight.Clear();
		playerPieceTurnHighlight.Clear();
		startingPositionHighlight.Clear();
		npcInteractRangeHighLight.Clear();
		elvenKingShockwaveHighLight.Clear();
	}
}
