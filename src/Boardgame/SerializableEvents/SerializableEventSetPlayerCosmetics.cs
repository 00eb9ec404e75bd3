/*
 * Sends one player's full set of cosmetics together with the cosmetic type being changed; any
 * client may send it, out of turn. The player ID goes first, then each of the ten cosmetic choices
 * as an int in a fixed order, then the type. ReadFrom must read them back in exactly that order,
 * or values land in the wrong slots.
 */
using System.IO;
using Boardgame.BoardgameActions;
using DataKeys;

namespace Boardgame.SerializableEvents
{
	public class SerializableEventSetPlayerCosmetics : SerializableEvent
	{
		private PlayerId playerId;

		private PlayerCosmetics playerCosmetics;
		private CosmeticType cosmeticType;

		public override bool IsAllowedOutOfTurn => true;
		public override bool OnlyAllowedToBeSentByMasterClient => false;

		public SerializableEventSetPlayerCosmetics() : base(Type.SetRank)
		{
		}

		public SerializableEventSetPlayerCosmetics(PlayerId playerId, PlayerCosmetics playerCosmetics,
			CosmeticType cosmeticType) : base(Type.SetPlayerCosmetics)
		{
			this.playerId = playerId;
			this.playerCosmetics = playerCosmetics;
			this.cosmeticType = cosmeticType;
		}

		public override void WriteTo(BinaryWriter binaryWriter)
		{
			base.WriteTo(binaryWriter);

			binaryWriter.Write(playerId.Value);
			// The order from guardian through bard is the wire format, so a new cosmetic slot must
			// go at the same position in both WriteTo and ReadFrom.
			binaryWriter.Write((int)playerCosmetics.guardianCosmetic);
			binaryWriter.Write((int)playerCosmetics.hunterCosmetic);
			binaryWriter.Write((int)playerCosmetics.assasinCosmetic);
			binaryWriter.Write((int)playerCosmetics.sorcererCosmetic);
			binaryWriter.Write((int)playerCosmetics.drawLineCosmetic);
			binaryWriter.Write((int)playerCosmetics.gloveCosmetic);
			binaryWriter.Write((int)playerCosmetics.baseplateCosmetic);
			binaryWriter.Write((int)playerCosmetics.maskCosmetic);
			binaryWriter.Write((int)playerCosmetics.dice12Cosmetic);
			binaryWriter.Write((int)playerCosmetics.bardCosmetic);

			binaryWriter.Write((int)cosmeticType);
		}

		public override void ReadFrom(BinaryReader binaryReader)
		{
			base.ReadFrom(binaryReader);

			playerId = new PlayerId(binaryReader.ReadInt32());

			playerCosmetics.guardianCosmetic = (GuardianCosmetic)binaryReader.ReadInt32();
			playerCosmetics.hunterCosmetic = (HunterCosmetic)binaryReader.ReadInt32();
			playerCosmetics.assasinCosmetic = (AssassinCosmetic)binaryReader.ReadInt32();
			playerCosmetics.sorcererCosmetic = (SorcererCosmetic)binaryReader.ReadInt32();
			playerCosmetics.drawLineCosmetic = (DrawLineCosmetic)binaryReader.ReadInt32();
			playerCosmetics.gloveCosmetic = (GloveCosmetic)binaryReader.ReadInt32();
			playerCosmetics.baseplateCosmetic = (BaseplateCosmetic)binaryReader.ReadInt32();
			playerCosmetics.maskCosmetic = (MaskCosmetic)binaryReader.ReadInt32();
			playerCosmetics.dice12Cosmetic = (Dice12Cosmetic)binaryReader.ReadInt32();
			playerCosmetics.bardCosmetic = (BardCosmetic)binaryReader.ReadInt32();

			// Read last because WriteTo writes it after all ten cosmetic slots.
			cosmeticType = (CosmeticType)binaryReader.ReadInt32();
		}

		public override BoardgameAction CreateBoardgameAction()
		{
			return new BoardgameActionSetPlayerCosmetics(gameContext, playerId, playerCosmetics, cosmeticType, RandomSeed);
		}
	}
}
