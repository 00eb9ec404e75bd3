/*
 * Works out which board tiles the local side can see and shows the result in two ways: pieces are
 * revealed or hidden, and a float texture that shaders read through global properties is
 * repainted. SetTileSet runs on board setup: it allocates a colour buffer and texture that start
 * fully fogged and initializes the shared VisibilityCalculator. UpdateVisibility then refills that
 * calculator from the current viewer pieces, updates piece visibility and restarts a coroutine
 * that repaints the texture over several frames. At most one such coroutine runs, because it is
 * tracked in textureUpdateCoroutine. The static helpers build or refill a calculator without
 * touching this instance's texture or pieces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using DataKeys;
using Unity.Mathematics;
using UnityEngine;

namespace Boardgame
{
  /// <summary>
  /// Manages fog of war tile visibility utilities.
  /// </summary>
  public class FogOfWar : Board.ITileVisibilityChecker
  {
    /// <summary>
    /// Each tile covers a 2x2 block of texels. For example, a 10x8 board gives a 20x16 texture and
    /// a buffer of 320 colours.
    /// </summary>
    private const int TextureResolutionMultiplier = 2;
    /// <summary>
    /// Number of tiles handled per frame before the texture coroutine yields, which is 400 texel
    /// writes. An 80-tile board finishes in a single pass.
    /// </summary>
    private const int TextureUpdateIterationsPerFrame = 100;
    
    /// <summary>
    /// Values are written only to the red channel of the RFloat texture, with 1 meaning fogged and
    /// 0 meaning visible.
    /// </summary>
    private const float fogOfWarNonvisibleValue = 1.0f;
    private const float fogOfWarVisibleValue = 0.0f;
    /// <summary>
    /// Initial fill colour. Its red component is 1, so the whole board reads as fogged until the
    /// first repaint finishes.
    /// </summary>
    private static readonly Color fogOfWarTextureColor = Color.white;
    
    private Texture2D fogOfWarTexture;
    /// <summary>
    /// CPU-side copy of the texture, stored row-major and indexed by GetColorArrayIndex. It is
    /// replaced in SetTileSet and written by the coroutine.
    /// </summary>
    private Color[] fogOfWarTexColors;
    /// <summary>
    /// Shared by the public visibility queries, UpdateVisibility and the texture coroutine. Queries
    /// return whatever the last successful recalculation produced.
    /// </summary>
    private VisibilityCalculator fogOfWarCalculator = new VisibilityCalculator();
    /// <summary>
    /// Kept so a newer update or a new tile set can stop the running repaint before another one
    /// starts writing the same buffer.
    /// </summary>
    private IEnumerator textureUpdateCoroutine;
    /// <summary>
    /// Used by UpdatePiecesVisibility. UpdateVisibility passes its own controller argument to the
    /// calculator, but piece reveal and hide always iterate this stored one.
    /// </summary>
    private PieceAndTurnController pieceAndTurnController;

    /// <summary>
    /// Property IDs are resolved once and set globally, so every material that uses these names
    /// reads the same texture and board size.
    /// </summary>
    private static readonly int fogofwarShaderTextureProperty = Shader.PropertyToID("_FogOfWarTexure");
    private static readonly int fogofwarShaderBoardwidthProperty = Shader.PropertyToID("_BoardWidth");
    private static readonly int fogofwarShaderBoardheightProperty = Shader.PropertyToID("_BoardHeight");
    
    
    public FogOfWar(PieceAndTurnController pieceAndTurnController)
    {
      this.pieceAndTurnController = pieceAndTurnController;
    }

    /// <summary>
    /// Returns a new calculator built from the current viewer positions, or null when there are no
    /// viewer pieces. A minRange above -1 raises every shorter vision range to that value.
    /// </summary>
    static public VisibilityCalculator GetFogOfWarVisibilityCalculator(PieceAndTurnController pieceAndTurnController, BoardModel boardModel, int minRange = -1)
    {
      // A moved-piece ID of -1 turns off the position substitution, and a null calc makes the
      // internal method allocate a new calculator.
      return GetFogOfWarVisibilityCalculatorInternal(pieceAndTurnController, boardModel, null, null,-1, new IntPoint2D(0,0), minRange);
    }
    
    /// <summary>
    /// Refills the given calculator in place. It returns false when there are no viewers, and in
    /// that case calc keeps its previous result unchanged.
    /// </summary>
    static public bool UpdateVisibilityCalculator(PieceAndTurnController pieceAndTurnController, BoardModel boardModel, VisibilityCalculator calc, TileSet tileSet)
    {
      var visibilityCalculation = GetFogOfWarVisibilityCalculatorInternal(pieceAndTurnController, boardModel, calc, tileSet);
      return visibilityCalculation != null;
    }

    /// <summary>
    /// Visibility calculator
    /// </summary>
    /// <param name="calc"> if it's null, a new object of VisibilityCalculator will be generated. Else, the given one will be updated. </param>
    static private VisibilityCalculator GetFogOfWarVisibilityCalculatorInternal(PieceAndTurnController pieceAndTurnController, BoardModel boardModel, VisibilityCalculator calc = null, TileSet tileSet = null, 
      int movedPieceId = -1, IntPoint2D newPosition = default, int minAllowedViewRange = -1) {
      // Returns before the tile set or calc is touched, so an empty viewer list leaves any
      // existing calculator as it was.
      var viewerPieces = GetViewerPieces(pieceAndTurnController);
      if(viewerPieces.Length == 0)
        return null;

      // Each viewer is packed into one int3 by ViewerToInt3: position, both ranges and the flag.
      var viewers = new int3[viewerPieces.Length];

      // Falls back to the board model's tile set when the caller gives none.
      if(tileSet == null)
        tileSet = boardModel.tileSet;
      
      for(var i = 0; i < viewerPieces.Length; i++)
      {
        var viewer = viewerPieces[i];
        // Only the min corner of gridPos is used. When movedPieceId matches this viewer,
        // newPosition is used instead, so visibility can be computed for a position the piece does
        // not occupy yet.
        var position =  movedPieceId == -1 ? 
          viewer.gridPos.min : 
          (viewer.networkID == movedPieceId ? newPosition :  viewer.gridPos.min);
        // Two separate values are passed: the current range from GetVisionRange and the configured
        // VisionRange from the piece config.
        var range = viewer.GetVisionRange();
        var blockViewRange = viewer.GetPieceConfig().VisionRange;

        // True only for player pieces that have none of the three listed stealth states.
        var playerDoesntLookForHiddenEnemies = viewer.IsPlayer() && !viewer.HasAnyEffectState(
          EffectStateType.Stealthed,
          EffectStateType.Invisibility,
          EffectStateType.PVPStealthed
        );

        // Raises both values only when the range is too short. With a minimum of 3, a range of 1
        // makes both values 3; a range of 5 keeps 5 and the configured block range.
        if (minAllowedViewRange > -1 && range < minAllowedViewRange)
        {
          range = minAllowedViewRange;
          blockViewRange = minAllowedViewRange;
        }

        viewers[i] = VisibilityCalculator.ViewerToInt3(position.x, position.y, range, blockViewRange, playerDoesntLookForHiddenEnemies);
      }

      if (calc == null)
      {
        calc = new VisibilityCalculator();
      }

      // Recomputes from scratch using the tile set, the packed viewers and the controller's
      // current vision-blocking pieces.
      calc.SetupAndCalculate(tileSet, viewers, pieceAndTurnController.GetVisionBlockingPieces(), false);
      
      return calc;
    }

    private static Piece[] GetViewerPieces(PieceAndTurnController pieceAndTurnController)
    {
      if (GameHub.GetGameMode == GameHub.GameMode.PVP)
        return GetPvpViewerPieces(pieceAndTurnController);
      
      return GetPveViewerPieces(pieceAndTurnController);
    }

    private static Piece[] GetPvpViewerPieces(PieceAndTurnController pieceAndTurnController)
    {
      // A local player on team 0 gets every piece on the board as a viewer.
      if ((int)PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID) == 0)
      {
        return pieceAndTurnController
          .GetPieces(_ => true);
      }

      // If the local player has no active piece, the first living teammate of their dead piece is
      // used.
      var playerPiece = pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);
      if (playerPiece == null && GameHub.GetGameMode == GameHub.GameMode.PVP)
      {
        playerPiece = GetAlivePieceInSameTeam(pieceAndTurnController);
      }

      // An empty array makes the internal method return null, so visibility is not recalculated.
      if (playerPiece == null)
        return new Piece[] { };
      // A blinded piece sees only through itself, ignoring teammates.
      if (playerPiece.HasEffectState(EffectStateType.Blinded))
        return new[] { playerPiece };

      // Otherwise every piece on the player's team contributes vision.
      return pieceAndTurnController
        .GetPieces(p => p.Team == playerPiece.Team);
    }

    /// <summary>
    /// If some of teammates is alive gets the piece from the first one. (Supporter when teammate died on round 1)
    /// </summary>
    private static Piece GetAlivePieceInSameTeam(PieceAndTurnController pieceAndTurnController)
      {
      // Looks for the local player's entry among the dead pieces and returns the first piece of
      // that team's living players. It returns null when there is no match or the team list is
      // empty.
      var deadPlayerPieces = pieceAndTurnController.GetDeadPlayerPieces();
      foreach (var deadPlayerPiece in deadPlayerPieces)
        {
        if (deadPlayerPiece.playerId != PlayerHub.MyPlayerID)
          continue;
        var teammates = pieceAndTurnController.GetPlayerPiecesInTeam(deadPlayerPiece.piece.Team);
        if (teammates.Count <= 0)
          continue;
        return teammates[0];
      }
      return null;
    }

    private static Piece[] GetPveViewerPieces(PieceAndTurnController pieceAndTurnController)
    {
      // In non-PVP modes, only pieces tagged with UpdateFogOfWar act as viewers.
      return pieceAndTurnController
        .GetPieces(piece => piece.HasPieceType(DataKeys.PieceType.UpdateFogOfWar));
    }

    /// <summary>
    /// Sets up all components that are required for Fog of War simubation and drawing.
    /// Should be called on board setup.
    /// </summary>
    /// <param name="tileSet"></param>
    public void SetTileSet(TileSet tileSet, List<TileRect> visionBlockingPieces)
    {
      // Stops a repaint still running for the previous board; otherwise it would keep writing into
      // the new, differently sized buffer.
      if (textureUpdateCoroutine != null) Prototyping.RG.StopCoroutine(textureUpdateCoroutine);

      // Buffer length is (SizeX*2)*(SizeY*2). It is filled so every texel starts fogged.
      fogOfWarTexColors = new Color[tileSet.SizeX * TextureResolutionMultiplier * tileSet.SizeY * TextureResolutionMultiplier];
      fogOfWarTexColors.Fill(fogOfWarTextureColor);

      InitFogOfWarTexture(tileSet.SizeX, tileSet.SizeY);

      // The calculator gets the tile set and blockers here, but it has no viewers until
      // UpdateVisibility runs.
      fogOfWarCalculator.Initialize(tileSet, visionBlockingPieces);
    }

    public bool IsVisibleInFogOfWar(TileRect rect, bool ignoreDarkness = false)
    {
      return fogOfWarCalculator.IsVisible(rect, ignoreDarkness);
    }
    
    public bool IsVisibleInFogOfWar(int x, int y, bool ignoreDarkness = false)
    {
      return fogOfWarCalculator.IsVisible(x, y, ignoreDarkness);
    }

    public bool IsWakingUpMonster(int x, int y)
    {
      return fogOfWarCalculator.IsWakingUpMonster(x, y);
    }

    /// <summary>
    /// Updates visbility grid and fog of war texture based on current game state.
    /// </summary>
    /// <param name="tileSet"></param>
    /// <param name="pieceAndTurnController"></param>
    public void UpdateVisibility(TileSet tileSet, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
    {
      var success = UpdateVisibilityCalculator(pieceAndTurnController, boardModel, fogOfWarCalculator, tileSet);
      // With no viewers, piece visibility is left as it was. The texture is still repainted from
      // the calculator's previous state.
      if (!success)
      {
        StartNewFowTextureUpdate(tileSet);
        return;
      }

      // Pieces update immediately, while the texture update finishes over later frames.
      UpdatePiecesVisibility();
      StartNewFowTextureUpdate(tileSet);
    }

    /// <summary>
    /// Creates FOW visibility texture
    /// </summary>
    /// <param name="width">Board width in tiles</param>
    /// <param name="height">Board height in tiles</param>
    private void InitFogOfWarTexture(int width, int height)
    {
      // A single-channel float texture with no mipmaps. Bilinear filtering blends neighbouring
      // texels, so the 2x2 blocks give soft fog edges.
      fogOfWarTexture = new Texture2D(width * TextureResolutionMultiplier, height * TextureResolutionMultiplier, TextureFormat.RFloat, false);
      fogOfWarTexture.filterMode = FilterMode.Bilinear;

      fogOfWarTexture.SetPixels(fogOfWarTexColors);
      fogOfWarTexture.Apply();

      // The board size is passed in tiles, not texels.
      Shader.SetGlobalTexture(fogofwarShaderTextureProperty, fogOfWarTexture);
      Shader.SetGlobalFloat(fogofwarShaderBoardwidthProperty, width);
      Shader.SetGlobalFloat(fogofwarShaderBoardheightProperty, height);
    }

    public void Dispose()
    {
      // Destroys the texture created by InitFogOfWarTexture.
      UnityEngine.Object.Destroy(fogOfWarTexture);
    }

    private int GetColorArrayIndex(int x, int y, int texSize)
    {
      // Row-major index. For example, x=3, y=2 and texSize=20 give 43.
      return x + y * texSize;
    }

    /// <summary>
    /// Starts updating of fog of war texture.
    /// </summary>
    /// <param name="tileSet"></param>
    private void StartNewFowTextureUpdate(TileSet tileSet)
    {
      // Restarts from the first tile, so the latest calculator state is always what finally gets
      // uploaded.
      if(textureUpdateCoroutine != null)
        Prototyping.RG.StopCoroutine(textureUpdateCoroutine);
      textureUpdateCoroutine = UpdateFogOfWarTextureCoroutine(tileSet);
      Prototyping.RG.StartCoroutine(textureUpdateCoroutine);
    }

    /// <summary>
    /// Updates FOW texture for the given tileset. The update is spread over several frames.
    /// </summary>
    /// <param name="tileSet"></param>
    /// <returns></returns>
    public IEnumerator UpdateFogOfWarTextureCoroutine(TileSet tileSet)
    {
      // Both bounds are inclusive.
      var min = tileSet.MinCoordinate;
      var max = tileSet.MaxCoordinate;
      // Row width of the texture in texels.
      var texSize = tileSet.SizeX * TextureResolutionMultiplier;

      int iteration = 0;

      for (var i = min.x; i <= max.x; i++)
      {
        for (var j = min.y; j <= max.y; j++)
        {
          var tilex = i;
          var tiley = j;

          // Tile (4,3) maps to texels (8,6), (9,6), (8,7) and (9,7), which become tl, tr, bl and
          // br.
          var x = tilex * TextureResolutionMultiplier;
          var y = tiley * TextureResolutionMultiplier;

          // Corners start fogged; only visible evidence clears them.
          float tl = fogOfWarNonvisibleValue;
          float tr = fogOfWarNonvisibleValue;
          float bl = fogOfWarNonvisibleValue;
          float br = fogOfWarNonvisibleValue;

          var tile = new IntPoint2D(i, j);

          if (fogOfWarCalculator.IsVisible(tile))
          {
            tl = fogOfWarVisibleValue;
            tr = fogOfWarVisibleValue;
            bl = fogOfWarVisibleValue;
            br = fogOfWarVisibleValue;
          }
          else
          {
            // For a fogged view-blocking tile next to visible tiles, the corners facing visible
            // neighbours are cleared. For example, a visible tile at x+1 clears tr and br, and one
            // at y+1 clears bl and br.
            if (tileSet.BlocksView(tile) && fogOfWarCalculator.HasVisibleNeighbours(tile))
            {
              // This is hack to remove the hard cut at the place visibility changes
              if (fogOfWarCalculator.IsVisible(tilex + 1, tiley))
              {
                tr = fogOfWarVisibleValue;
                br = fogOfWarVisibleValue;
              }
              if (fogOfWarCalculator.IsVisible(tilex - 1, tiley))
              {
                tl = fogOfWarVisibleValue;
                bl = fogOfWarVisibleValue;
              }
              if (fogOfWarCalculator.IsVisible(tilex, tiley + 1))
              {
                bl = fogOfWarVisibleValue;
                br = fogOfWarVisibleValue;
              }
              if (fogOfWarCalculator.IsVisible(tilex, tiley - 1))
              {
                tl = fogOfWarVisibleValue;
                tr = fogOfWarVisibleValue;
              }

              // A visible diagonal neighbour clears only the single corner that touches it.
              if (fogOfWarCalculator.IsVisible(tilex + 1, tiley + 1))
              {
                br = fogOfWarVisibleValue;
              }
              if (fogOfWarCalculator.IsVisible(tilex - 1, tiley + 1))
              {
                bl = fogOfWarVisibleValue;
              }
              if (fogOfWarCalculator.IsVisible(tilex + 1, tiley - 1))
              {
                tr = fogOfWarVisibleValue;
              }
              if (fogOfWarCalculator.IsVisible(tilex - 1, tiley - 1))
              {
                tl = fogOfWarVisibleValue;
              }
            }
          }

          // Only the red channel changes; the other channels keep the white fill.
          fogOfWarTexColors[GetColorArrayIndex(x + 0, y + 0, texSize)].r = tl;
          fogOfWarTexColors[GetColorArrayIndex(x + 1, y + 0, texSize)].r = tr;
          fogOfWarTexColors[GetColorArrayIndex(x + 0, y + 1, texSize)].r = bl;
          fogOfWarTexColors[GetColorArrayIndex(x + 1, y + 1, texSize)].r = br;
          
          // Every 100 tiles the counter resets and the coroutine yields, resuming next frame.
          if (++iteration >= TextureUpdateIterationsPerFrame)
          {
            iteration = 0;
            yield return null;
          }
        }
      }

      // The texture is uploaded once after the loop, so shaders never see a half-written buffer.
      fogOfWarTexture.SetPixels(fogOfWarTexColors);

      Shader.SetGlobalFloat(fogofwarShaderBoardwidthProperty, tileSet.SizeX);
      Shader.SetGlobalFloat(fogofwarShaderBoardheightProperty, tileSet.SizeY);

      fogOfWarTexture.Apply();

      yield return null;
    }

    /// <summary>
    /// Updates pieces visibility on the current board.
    /// Should be called after visibility grid update.
    /// </summary>
    void UpdatePiecesVisibility()
    {
      // Every piece is re-evaluated against the freshly computed calculator.
      foreach (var piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
      {
        // Pieces without a fog-of-war component are never hidden or revealed here.
        var pieceFogOfWar = piece.GetPieceFogOfWar();
        if (pieceFogOfWar == null)
          continue;
        
        var isInVisibilityCalculator = fogOfWarCalculator.IsVisible(piece.gridPos);
        var isVisibleByOtherTeams = VisibilityHelper.IsVisibleByTeamConsideringStatusEffects(piece, PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID));
        // Combined with the override below, the net result is calculator-visible AND visible to
        // the local team.
        var isvisibleInFogOfWar = isInVisibilityCalculator || !isVisibleByOtherTeams;
        
        // Don't reveal stealthed players for other players.
        if (!isVisibleByOtherTeams)
        {
          isvisibleInFogOfWar = false;
          // The reveal effect plays only when a piece that is currently shown becomes hidden
          // because of status effects.
          if (pieceFogOfWar.IsVisible)
          {
            PlayStealthRevealedVFX(piece);
          }
        }
        
        // Some effects are reveal immediately on the mearest second update.
        var revealByState = piece.HasAnyEffectState(StatusEffectsConfig.effectsRevealed);
        if (isvisibleInFogOfWar || revealByState)
        {
          pieceFogOfWar.OnRevealed();
          if (piece.IsInteractable() || piece.IsNPC())
          {
            // The flag is only ever set to true, so once an interactable or NPC has been seen it
            // stays marked discovered.
            if (!piece.PieceVisualState.HasFlag(PieceVisualStateFlag.InteractableDiscovered))
            {
              piece.SetPieceVisualStateFlag(PieceVisualStateFlag.InteractableDiscovered, true);
            }
          }
        }
        else
        {
          // Interactables marked alwaysVisible are never hidden. For non-interactables the check
          // short-circuits, so GetInteractable is not called.
          if (!piece.IsInteractable() || !piece.GetInteractable().alwaysVisible)
            pieceFogOfWar.OnHidden();
        }
      }
    }
    
    private static void PlayStealthRevealedVFX(Piece piece)
    {
      // The pooled effect is parented to the piece, placed at its position and handed back to the
      // pool when it finishes.
      var vfx = StartupSingleInstanceBehaviour<GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(VFXId.StealthReveal).gameObject, piece.GameObject.transform);
      vfx.gameObject.transform.position = piece.GameObject.transform.position;
      StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseGameObjectWhenFinished(vfx);
    }
  }
}
