/*
 * Network event that removes one status effect from a piece. It applies the change directly while
 * being converted and returns null instead of an action. When the removed state is Stealthed, it
 * plays a stealth-reveal effect first.
 */
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.PrefabRegistries;
using DataKeys;

namespace Boardgame.SerializableEvents {
	public class SerializableEventRemoveEffectState : SerializableEvent {
		public int pieceID;
		public EffectStateType effectStateType;
		
		public SerializableEventRemoveEffectState() : base(Type.RemoveEffectState, -1) { }

		public SerializableEventRemoveEffectState(int pieceID, EffectStateType effectStateType) : base(Type.RemoveEffectState, pieceID) {
			this.pieceID = pieceID;
			this.effectStateType = effectStateType;
		}

		public override bool IsAllowedOutOfTurn => true;
		public override bool OnlyAllowedToBeSentByMasterClient => false;

		/// <summary>
		/// Reads the piece id and the effect type as two 32-bit integers after the base fields, in
		/// the same order WriteTo uses.
		/// </summary>
		public override void ReadFrom(BinaryReader binaryReader) {
			base.ReadFrom(binaryReader);
			pieceID = binaryReader.ReadInt32();
			effectStateType = (EffectStateType) binaryReader.ReadInt32();
		}

		public override void WriteTo(BinaryWriter binaryWriter) {
			base.WriteTo(binaryWriter);
			binaryWriter.Write(pieceID);
			binaryWriter.Write((int) effectStateType);
		}

		public override BoardgameAction CreateBoardgameAction() {
			Piece piece = gameContext.pieceAndTurnController.GetPiece(pieceID, PieceAndTurnController.SearchPiece.All);

			if (effectStateType == EffectStateType.Stealthed) {
				PlayStealthRevealedVFX(piece);
			}

			piece.effectSink.RemoveStatusEffect(effectStateType);
			return null;
		}

		/// <summary>
		/// Takes a pooled instance of the StealthReveal VFX, parented to the piece, moves it to the
		/// piece's position, and lets the pool take it back once it finishes.
		/// </summary>
		private void PlayStealthRevealedVFX(Piece piece) {
			PooledGameObject stealthRevealFX = GameObjectPool.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(VFXId.StealthReveal).gameObject,
				piece.GameObject.transform, "");
			stealthRevealFX.gameObject.transform.position = piece.GameObject.transform.position;
			GameObjectPool.Instance.ReleaseGameObjectWhenFinished(stealthRevealFX);
		}
	}
}
