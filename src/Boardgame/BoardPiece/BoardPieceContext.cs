using Boardgame.BoardEntities;
using Boardgame.Data;
using Prototyping;
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.BoardPiece
{
    /// <summary>
    /// Shared per-piece references and state held for one board piece.
    /// </summary>
    public class BoardPieceContext
    {
        public Piece piece;

        public int pieceId;
        public PlayerId playerId;
        public DataKeys.BoardPieceId pieceType;

        public Transform  pieceTransform;
        public PieceConfigData pieceConfig;
        public PieceInternalAssets pieceInternalAssets;
        public Grabbable grabbable;
        public IPieceHighlight pieceHighlight;

        public GameObject wobbleHolder;
        public GameObject characterHeightMarker; // Generic marker for character height. Currently used for tile detection in bossfight. 

        public AbovePieceInfo abovePieceInfo; // animation used for poisoned and instantiated as a child of this object 
        
        public bool isInteractable;
        public bool interactableShowPoiArrow;
        public Interactable.Type interactableType;

        public List<GameObject> highlightRenderer;

        public PieceFogOfWar fogOfWar;
        public MeshRenderer basePlateMR;
        public GameObject heroSkinGameObject;
        
        public GameObject baseplateGameObject;
        public GameContext gameContext;
        
        public PieceTags tags;
    }
}
