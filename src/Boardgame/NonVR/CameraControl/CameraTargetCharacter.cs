/*
 * Registers a character piece as a camera target once it is assembled, caching its grabbable,
 * miniature and board piece context first.
 */
using Boardgame.BoardPiece;
using Boardgame.NonVR.BoardPiece;
using Prototyping;

namespace Boardgame.NonVR.CameraControl
{
	public class CameraTargetCharacter : CameraTargetBase, IBoardPieceComponent
	{
		public override CameraTargetType targetType => CameraTargetType.Character;

		public void OnAssembled(BoardPieceContext context)
		{
			grabbable = GetComponent<Grabbable>();
			miniature = GetComponent<NonVrGrabbableMiniature>();
			boardPieceContext = context;

			Register();
		}
	}
}
