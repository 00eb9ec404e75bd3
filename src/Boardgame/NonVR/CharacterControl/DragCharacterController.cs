/*
 * Mouse drag-and-drop character controller that takes its input settings from the game context and
 * adds the ability to cancel an in-progress drag.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.NonVR.BoardPiece;

namespace Boardgame.NonVR.CharacterControl
{
    public class DragCharacterController : BaseCharacterController
    {
        DesktopInputSettings inputSettings;

        /// <summary>
        /// Rejects every tile. Being static readonly, the same delegate instance is passed to both
        /// AddMoveFilter and RemoveMoveFilter.
        /// </summary>
        private static readonly System.Func<Piece, IntPoint2D, bool> CancelMoveFilter = (Piece piece, IntPoint2D tile) => false;

        public DragCharacterController(CharacterControlType characterControlType, GameContext gameContext) : base(characterControlType, gameContext)
        {
        }

        protected override void Initialize()
        {
            inputSettings = gameContext.nonVr.settings.desktopInputSettings;

            base.Initialize();
        }

        /// <summary>
        /// Returns false when nothing is being grabbed. Otherwise the reject-all filter is attached
        /// while grabbing ends, so the release cannot place the piece on a tile, and the finally
        /// block removes it even if EndGrabbing throws.
        /// </summary>
        public override bool CancelDrag()
        {
            if (!inputSettings.IsGrabbing)
                return false;

            var miniature = characterControl.Settings.ThisTurnLocalMiniature;
            miniature.AddMoveFilter(CancelMoveFilter);
            try
            {
                inputSettings.EndGrabbing();
            }
            finally
            {
                miniature.RemoveMoveFilter(CancelMoveFilter);
            }

            return true;
        }
    }
}
