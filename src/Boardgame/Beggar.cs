/*
 * Tracks how many trades a beggar NPC has left and turns interaction off once none remain. Beggar
 * keeps its counters in a BeggarState, which GetNPCState returns and which writes and reads them
 * in a fixed order. Each trade-completed callback updates that state first, then clears
 * CanInteract if neither a normal trade nor the special trade is still available.
 */
namespace Boardgame
{
	using Boardgame;
	using Boardgame.BoardEntities;

	public class Beggar : NPC
	{
		private readonly BeggarState beggarState = new BeggarState();

		/// <summary>
		/// The count starts at zero, so normal trades are allowed at counts 0, 1 and 2, which makes
		/// three in total.
		/// </summary>
		private const int maxNormalTradeCount = 3;

		public bool CanDoNormalTrade
		{
			get
			{
				return beggarState.normalcompletedTradeCount < maxNormalTradeCount;
			}
		}

		public bool CanDoSpecialTrade
		{
			get
			{
				return !beggarState.specialTradeCompleted;
			}
		}

		public bool CanTrade
		{
			get
			{
				return CanDoNormalTrade || CanDoSpecialTrade;
			}
		}

        public override NPCState GetNPCState() { return beggarState; }

		public override void InitCustom(Piece piece, GameContext gameContext) { }

        public override void OnInteractionCancelled()
        {
            if (MyPiece.GameObject != null)
                MotherbrainAudio.OnBeggarCancelInteraction(MyPiece.GameObject.transform);
        }

        public override void OnInteractionFinalized()
        {
            if (MyPiece.GameObject != null)
                MotherbrainAudio.OnBeggarFinalizeInteraction(MyPiece.GameObject.transform);
        }

        protected override void OnFogOfWarRevealCustom()
        {
            // Plays the reveal sound only while hasBeenFound is unset and the piece has a scene
            // object.
            if (!beggarState.hasBeenFound && MyPiece.GameObject != null)
                MotherbrainAudio.OnBeggarRevealed(MyPiece.GameObject.transform);
        }
        protected override void OnFogOfWarHiddenCustom() { }

        public void OnNormalTradeCompleted()
		{
			beggarState.normalcompletedTradeCount += 1;

			if(CanTrade == false)
			{
				CanInteract = false;
			}
		}

		public void OnSpecialTradeCompleted()
		{
			beggarState.specialTradeCompleted = true;

			if(CanTrade == false)
			{
				CanInteract = false;
			}
		}
	}

	public class BeggarState : NPCState
	{
		public int normalcompletedTradeCount;
		public bool specialTradeCompleted;

		public BeggarState()
		{
			normalcompletedTradeCount = 0;
			specialTradeCompleted = false;
		}

		/// <summary>
		/// The write order (int, then bool) must match DeserializeFromCustom, which reads the same
		/// fields in the same order.
		/// </summary>
		protected override void SerializeToCustom(GameStateBinaryWriter writer)
		{
			writer.Write(normalcompletedTradeCount);
			writer.Write(specialTradeCompleted);
		}

		protected override void DeserializeFromCustom(System.IO.BinaryReader reader)
		{
			normalcompletedTradeCount = reader.ReadInt32();
			specialTradeCompleted = reader.ReadBoolean();
		}
	}
}
