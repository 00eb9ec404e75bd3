/*
 * Captures a target piece together with whether the querying piece could see it and reach melee
 * range of it when the value was built. A default value has no piece and is invalid.
 */
using Boardgame.BoardEntities;

namespace Boardgame.Board
{
	public readonly struct AttackTarget
	{
		public readonly Piece piece;

		public readonly bool pieceVisible;

		public readonly bool inMeleeAttackRange;

		public bool Valid => piece != null;

		/// <summary>
		/// The target must be non-null, because its grid position is read here.
		/// </summary>
		public AttackTarget(BoardQuery query, Piece target, Piece attacker)
		{
			piece = target;
			pieceVisible = query.IsVisible(piece.gridPos);
			inMeleeAttackRange = query.GetIsInMeleeRange(attacker, target.gridPos);
		}

		public override string ToString()
		{
			if (!Valid)
			{
				return "invalid AttackTarget";
			}
			return $"AttackTarget piece: {piece}, can I see it: {pieceVisible}, is it in meleeRange: {inMeleeAttackRange}";
		}
	}
}
