/*
 * Holds the progress of one beggar trade conversation and writes it to the game state stream.
 */
namespace Boardgame
{
	using Boardgame;
	using Prototyping;

	public class BeggarInteractionState : IGameStateSerializable
	{
		public bool hasProgressedInteraction;
		public bool tradeAccepted;
		public DataKeys.AbilityKey currentTradedCard;
		public int textVariant;
		public int textVariantAdditionalText;

		public BeggarInteractionState()
		{
			ClearState();
		}
		/// <summary>
		/// The constructor resets to the same values: no progress, no accepted trade, card Invalid,
		/// and -1 for both text variants.
		/// </summary>
		public void ClearState()
		{
			hasProgressedInteraction = false;
			tradeAccepted = false;
			currentTradedCard = DataKeys.AbilityKey.Invalid;
			textVariant = -1;
			textVariantAdditionalText = -1;
		}
		public void SerializeTo(GameStateBinaryWriter writer)
		{
			writer.Write(hasProgressedInteraction);
			writer.Write(tradeAccepted);
			// The card key is written as its underlying int value.
			writer.Write((int)currentTradedCard);
			writer.Write(textVariant);
			writer.Write(textVariantAdditionalText);
		}
	}
}
