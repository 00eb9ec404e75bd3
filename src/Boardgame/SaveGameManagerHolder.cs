/*
 * Startup component whose Init builds the SaveGameManager from the game context, storing it both
 * here and in the static instance, with hash checking on.
 */
using UnityEngine;

namespace Boardgame
{
	public sealed class SaveGameManagerHolder : StartupBehaviour
	{
		public SaveGameManager instance;

		public override void InternalSetup()
		{
		}

		public override void Init()
		{
			instance = SaveGameManager.instance  = new SaveGameManager(gameContext.pieceAndTurnController, () => gameContext.playerDataController.GetAccountID(), gameContext.levelSequenceConfiguration, gameContext.levelManager, true);
		}
	}
}
