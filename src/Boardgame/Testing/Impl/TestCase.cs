using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Boardgame.Testing.Impl
{
	/// <summary>
	/// TestCase is what represents our test cases.
	/// Inner workings goes like:
	/// 1. Add the actions we wish to be run as a queue with AddPieceQueueEntry().
	/// 2. When TestSuite launches the test it will do it by executing the method RunNextTest()
	/// 3. RunNextTest() will traverse the piece queue and run the TestCommands that are added to it
	/// </summary>
	public class TestCase
    {
		public string sceneName { get; private set; }
		public string testName { get; private set; }
		public int minRequiredPlayers { get; private set; }
		public bool ignored { get; private set; }
		public string ignoreReason { get; private set; }
		public bool running { get; private set; }
		public bool completed { get; private set; }

		public bool disableAI;

		public bool success;

		private List<RuntimePieceSetup> runtimePieceSetups = new List<RuntimePieceSetup>();

		
		private List<PieceQueue> piecesWithActions;

		private TestLogHelper logger;

		private Action onSetup;
		private Action onTeardown;
		private IRnd mockedRandom;

		// Constructor
		public TestCase(string sceneName, string testName,  DataKeys.BoardPieceId player1BoardPieceId, int minRequiredPlayers)
		{
			this.sceneName = sceneName;
			this.testName = testName;

			piecesWithActions = new List<PieceQueue>();

			running = false;
			completed = false;
			ignored = false;
			ignoreReason = "";

			this.minRequiredPlayers = minRequiredPlayers;

			// Default to player1-pieceConfig
			AddRuntimePieceSetup(player1BoardPieceId, TestTag.Tag.Player1);
		}


		public void SetIgnoreTestCase(string reason)
		{
			ignored = true;
			ignoreReason = reason;
			completed = true;
		}

		
		public void SetOnSetupCallback(Action f)
		{
			onSetup = f;
		}


		public void SetOnTeardownCallback(Action f)
		{
			onTeardown = f;
		}


		public void SetMockedRandomizerThatAlwaysReturn(float alwaysReturn)
		{
			mockedRandom = new StubbedRandom(alwaysReturn);
		}

		public void SetMockedRng(IRnd rngInstance)
		{
			mockedRandom = rngInstance;
		}

		/// <summary>
		/// The queue of the pieces attached to this test case
		/// Supports multiple pieces(StandaloneTest vs MultiplayerTest)
		/// </summary>
		/// <param name="pq"></param>
		public void AddPieceQueueEntry(PieceQueue pq)
		{
			piecesWithActions.Add(pq);
		}
		
		/// <summary>
		/// Shared by every TestCase and only ever incremented, so each runtime piece gets a
		/// distinct view id within the process even across tests; starting high keeps them apart
		/// from low ids.
		/// </summary>
		private static int fakeViewId = 90000;
		
		/// <summary>
		/// Registers a piece built from a runtime config rather than a registry id; boardPieceId
		/// None marks it as mocked when pieces are instantiated.
		/// </summary>
		public void AddRuntimePieceSetup(PieceConfigConfig mockedConfig , TestTag.Tag tag)
		{
			// Only the first existing setup with this tag is dropped, so a tag never ends up with
			// two setups once added through these methods.
			RemoveDuplicateTags(tag);
			runtimePieceSetups.Add(new RuntimePieceSetup()
			{
				boardPieceId = DataKeys.BoardPieceId.None,
				runtimeCreatedConfig = mockedConfig,
				prefab = null,
				tag = tag
			});
		}
		
		public struct PieceConfigConfig
		{
			public PieceConfigData pieceConfigDTO;
			public Team? Team;
			public PieceConfigConfig(PieceConfigData dto, Team? team)
			{
				pieceConfigDTO = dto;
				Team = team;
			}

			public bool InvalidData()
			{
				// Compares the DTO against null; a default struct built without a
				// config is treated as invalid and replaced by a generated enemy config.
				return pieceConfigDTO == null;
			}
		}

		private struct RuntimePieceSetup
		{
			public DataKeys.BoardPieceId boardPieceId;
			public int pieceConfigId;
			public PieceConfigConfig runtimeCreatedConfig;
			public GameObject prefab;
			public TestTag.Tag tag;
		}

		/// <summary>
		/// pieceConfigId -1 marks a setup that loads its config from game data by boardPieceId
		/// instead of a runtime config.
		/// </summary>
		public void AddRuntimePieceSetup(DataKeys.BoardPieceId boardPieceId, TestTag.Tag tag)
		{
			RemoveDuplicateTags(tag);
			runtimePieceSetups.Add(new RuntimePieceSetup()
			{
				boardPieceId = boardPieceId,
				pieceConfigId = -1,
				prefab = null,
				tag = tag
			});
		}

		/// <summary>
		/// If we add two runtime setups with the same tag, pieces will go unused, because the piece count and setup count won't
		/// match, 
		/// </summary>
		/// <param name="tag"></param>
		private void RemoveDuplicateTags(TestTag.Tag tag)
		{
			// Returns after the first match, so this relies on at most one setup per tag being
			// kept by the Add methods.
			for (int i = 0; i < runtimePieceSetups.Count; i++)
			{
				if (runtimePieceSetups[i].tag == tag)
				{
					runtimePieceSetups.RemoveAt(i);
					return;
				}
			}
		}

		/// <summary>
		/// Instantiates all our runtime mocked pieces and registers them to GameContext
		/// </summary>
		public void TryInstantiateRuntimePieces(Transform parent)
		{
			for (int i = 0; i < runtimePieceSetups.Count; i++)
			{
				/// -- USE TEST TAG MAP -- ///
				Team? customPieceConfigTeam = null;
				PieceConfigData loadedPieceConfig;
				GameObject prefab = TestSuite.testConfiguration.testBoardGameTemplatePiece;

                // An id of zero means no registry piece was given, so the template prefab and a
                // runtime config are used.
                bool isMockedPiece = (int) runtimePieceSetups[i].boardPieceId == 0;

				if (isMockedPiece)
				{
					var setup = runtimePieceSetups[i];
					if (setup.runtimeCreatedConfig.InvalidData())
					{
						var cfgConfig = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().Build();
						loadedPieceConfig = cfgConfig.pieceConfigDTO;
						customPieceConfigTeam = cfgConfig.Team;
					}
					else
					{
						loadedPieceConfig = runtimePieceSetups[i].runtimeCreatedConfig.pieceConfigDTO;
						customPieceConfigTeam = runtimePieceSetups[i].runtimeCreatedConfig.Team;
					}

					// Rebuilds the lookup table once for every registry entry whose id is zero,
					// not just once overall.
					for (int j = 0; j < BoardPieceRegistry.Instance.boardPieces.Length; j++)
					{
						if((int)BoardPieceRegistry.Instance.boardPieces[j].id == 0)
						{
							// One of our generated / runtime created configs was pulled from registry cache on startup
							// Regenerate the cache so that it will trigger a new round of significant unique IDs
							BoardPieceRegistry.Instance.ReGenerateLookupTable();
						}
					}
				}
                else
				{
					prefab = BoardPieceRegistry.Instance.GetPrefab(runtimePieceSetups[i].boardPieceId);
					loadedPieceConfig = BrainTest.gameContext.gameDataAPI.GetPieceConfig(runtimePieceSetups[i].boardPieceId, GameConfigType.Elven);
				}
				
				// Position is set from the tag before tile coordinates are read, so the
				// coordinates come from the tagged spot and not the parent's origin.
				var pieceInstance = UnityEngine.Object.Instantiate(prefab, parent);

				pieceInstance.transform.position = TestTagMapping.GetPositionFromTag(runtimePieceSetups[i].tag);
				var viewIdForPieceInstance = fakeViewId++;

				var coords = BrainTest.gameContext.boardModel.GetTileCoordinatesAtLocalPos(pieceInstance.transform.localPosition);

				var gamePiece = BoardEntities.Piece.CreatePiece(loadedPieceConfig,
					runtimePieceSetups[i].boardPieceId,
					photonViewId: viewIdForPieceInstance,
					gridPos: coords,
					spawnRotation: 0,
					staticPieceId: 0,
					team: customPieceConfigTeam.GetValueOrDefault());
                    
				// Player id 1 is used only for player pieces that have a character class;
				// everything else, including mocked configs, goes to player 0.
				var gamePlayer = new PlayerId(0);
				if (gamePiece.IsPlayer() && gamePiece.characterClass != DataKeys.CharacterClass.None)
				{
					gamePlayer = new PlayerId(1);
				}
				// A team from a runtime config wins; the tag and piece-id rules in SetPieceTeam
				// apply only when no team was given.
				if (!customPieceConfigTeam.HasValue)
				{
					SetPieceTeam(gamePiece, runtimePieceSetups[i].tag);
				}
				BrainTest.gameContext.pieceAndTurnController.AddPiece(gamePlayer, gamePiece);

				// A bit of a code smell here, we could probably test the tags for various components
				var boardPiece = pieceInstance.AddComponent<BoardPiece.AssembleBoardPiece>();
                
				boardPiece.DoAssembleWithoutPlayer(gamePiece, BrainTest.gameContext);
				
				BrainTest.gameContext.pieceAndTurnController.InvokeMyPieceSpawned(gamePlayer);
                
				if (BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(gamePiece.gridPos.min))
				{
					var fogOfWarPiece = gamePiece.GetPieceFogOfWar();
					fogOfWarPiece?.OnRevealed();
				}

				// The tag is mapped to the fake view id so later commands can find this piece
				// through TestTagMapping.
				TestTagMapping.AddMapping(runtimePieceSetups[i].tag, viewIdForPieceInstance);
			}

			// Fog is refreshed once after all pieces exist, and is skipped when there were no
			// setups.
			if (runtimePieceSetups.Count > 0)
			{
				Boardgame.BoardgameActions.BoardgameActionUpdateFog.UpdateFogOfWarImmediately(BrainTest.gameContext, BrainTest.gameContext.boardModel);
			}
		}
		
        /// <summary>
        /// Sets this cached pieces team
        /// </summary>
        /// <param name="piece"></param>
        /// <param name="tag"></param>
        private void SetPieceTeam(Piece piece, TestTag.Tag tag)
        {
            // Props are forced to no team before the tag is looked at, so an oil lamp placed on a
            // Player1 tag still gets Team.None.
            switch (piece.boardPieceId)
            {
                case DataKeys.BoardPieceId.OilLamp:
                case DataKeys.BoardPieceId.TreasureChest:
                case DataKeys.BoardPieceId.LevelEntrance:
                case DataKeys.BoardPieceId.LevelExitForestPortal:
                    piece.UncharmedBaseTeam = Team.None;
                    return;
            }

			switch (tag)
            {
	            case TestTag.Tag.Player1:
	            case TestTag.Tag.Player2:
	            case TestTag.Tag.Player3:
	            case TestTag.Tag.Player4:
		            piece.UncharmedBaseTeam = Team.One;
		            return;
	            case TestTag.Tag.Enemy1:
	            case TestTag.Tag.Enemy2:
	            case TestTag.Tag.Enemy3:
	            case TestTag.Tag.Enemy4:
	            case TestTag.Tag.Enemy5:
	            case TestTag.Tag.Enemy6:
	            case TestTag.Tag.Enemy7:
	            case TestTag.Tag.Enemy8:
	            case TestTag.Tag.Enemy9:
	            case TestTag.Tag.Enemy10:
		            piece.UncharmedBaseTeam = Team.Two;
		            return;
	            case TestTag.Tag.LevelExit: // always is team none in the games themselves
		            piece.UncharmedBaseTeam = Team.None;
		            return;
            }



			// Reached only for tags that are neither player, enemy nor LevelExit; ids not listed
			// fall through to Team.Two as well.
			switch (piece.boardPieceId)
			{
				case DataKeys.BoardPieceId.AltarOfBlessing:
				case DataKeys.BoardPieceId.OilLamp:
				case DataKeys.BoardPieceId.GoldPile:
				case DataKeys.BoardPieceId.LevelEntrance:
				case DataKeys.BoardPieceId.LevelExit:
				case DataKeys.BoardPieceId.TreasureChest:
				case DataKeys.BoardPieceId.TreasureChestGold:
				case DataKeys.BoardPieceId.Door1x2Tile:
				case DataKeys.BoardPieceId.ProximityMine:
				case DataKeys.BoardPieceId.MagicWall:
				case DataKeys.BoardPieceId.RootVine:
				case DataKeys.BoardPieceId.Barricade:
				case DataKeys.BoardPieceId.SpiderEgg:
				case DataKeys.BoardPieceId.Door1x1Tile:
				case DataKeys.BoardPieceId.Door1x3Tile:
				case DataKeys.BoardPieceId.GasLamp:
				case DataKeys.BoardPieceId.IceLamp:
				case DataKeys.BoardPieceId.SporeFungus:
				case DataKeys.BoardPieceId.EndLevelChest:
				case DataKeys.BoardPieceId.Torch:
				case DataKeys.BoardPieceId.VortexLamp:
				case DataKeys.BoardPieceId.LevelEntranceForestPortal:
				case DataKeys.BoardPieceId.LevelExitForestPortal:
				case DataKeys.BoardPieceId.ForestEndLevelChest:
					piece.UncharmedBaseTeam = Team.None;
					return;


				case DataKeys.BoardPieceId.HeroGuardian:
				case DataKeys.BoardPieceId.HeroHunter:
				case DataKeys.BoardPieceId.HeroRogue:
				case DataKeys.BoardPieceId.HeroSorcerer:
				case DataKeys.BoardPieceId.Lure:
				case DataKeys.BoardPieceId.HeroBot:
				case DataKeys.BoardPieceId.HeroBard:
				case DataKeys.BoardPieceId.HeroWarlock:
				case DataKeys.BoardPieceId.HeroBarbarian:
					piece.UncharmedBaseTeam = Team.One;
					return;

				case DataKeys.BoardPieceId.CavetrollBoss:
				case DataKeys.BoardPieceId.ElvenArcher:
				case DataKeys.BoardPieceId.ElvenQueen:
				case DataKeys.BoardPieceId.ElvenMarauder:
				case DataKeys.BoardPieceId.ElvenPriest:
				case DataKeys.BoardPieceId.ElvenSkirmisher:
				case DataKeys.BoardPieceId.ScabRat:
				case DataKeys.BoardPieceId.GiantSlime:
				case DataKeys.BoardPieceId.GoblinMadUn:
				case DataKeys.BoardPieceId.GoblinChieftan:
				case DataKeys.BoardPieceId.GoblinFighter:
				case DataKeys.BoardPieceId.GoblinRanger:
				case DataKeys.BoardPieceId.PoisonousRat:
				case DataKeys.BoardPieceId.Rat:
				case DataKeys.BoardPieceId.RatNest:
				case DataKeys.BoardPieceId.Seeker:
				case DataKeys.BoardPieceId.Slimeling:
				case DataKeys.BoardPieceId.SilentSentinel:
				case DataKeys.BoardPieceId.ElvenCultist:
				case DataKeys.BoardPieceId.GiantSpider:
				case DataKeys.BoardPieceId.Spider:
				case DataKeys.BoardPieceId.FireElemental:
				case DataKeys.BoardPieceId.IceElemental:
				case DataKeys.BoardPieceId.ElvenMystic:
				case DataKeys.BoardPieceId.ElvenHound:
				case DataKeys.BoardPieceId.SwordOfAvalon:
				case DataKeys.BoardPieceId.EyeOfAvalon:
				case DataKeys.BoardPieceId.BotBoxHead:
				case DataKeys.BoardPieceId.ChestGoblin:
				case DataKeys.BoardPieceId.Mimic:
				case DataKeys.BoardPieceId.RatKing:
				case DataKeys.BoardPieceId.EarthElemental:
				case DataKeys.BoardPieceId.Gorgon:
				case DataKeys.BoardPieceId.OnboardingRat:
				case DataKeys.BoardPieceId.SmiteWard:
				case DataKeys.BoardPieceId.HealingBeacon:
				case DataKeys.BoardPieceId.TheUnseen:
				case DataKeys.BoardPieceId.TheUnspoken:
				case DataKeys.BoardPieceId.TheUnheard:
				case DataKeys.BoardPieceId.Verochka:
				case DataKeys.BoardPieceId.Bandit:
				case DataKeys.BoardPieceId.Thug:
				case DataKeys.BoardPieceId.Sigataur:
				case DataKeys.BoardPieceId.Tornado:
				case DataKeys.BoardPieceId.MotherCy:
				case DataKeys.BoardPieceId.KillerBee:
				case DataKeys.BoardPieceId.KillerBeeHive:
				case DataKeys.BoardPieceId.CultMemberElder:
				case DataKeys.BoardPieceId.DruidHoundMaster:
				case DataKeys.BoardPieceId.DruidArcher:
				case DataKeys.BoardPieceId.RootGolem:
				case DataKeys.BoardPieceId.RootCreeper:
				case DataKeys.BoardPieceId.RootHound:
				case DataKeys.BoardPieceId.RootLord:
				case DataKeys.BoardPieceId.RootMage:
				case DataKeys.BoardPieceId.RootBeast:
				case DataKeys.BoardPieceId.Wyvern:
				case DataKeys.BoardPieceId.Brookmare:
					piece.UncharmedBaseTeam = Team.Two;
					return;
			}
			piece.UncharmedBaseTeam = Team.Two;
		}

		
		/// <summary>
		/// Will run next PieceQueue in queue, or execute the test from the start (since we may start when the internal
		/// stack exists because of a previous test)
		/// </summary>
		public void RunNextTest(TestCaseContext context)
		{
			// Setup runs only on the first call of a run; later calls only step through the piece
			// queues.
			if (!running)
			{
				running = true;
				success = true;

				// The factory returns the same mocked instance for every seed, so all random draws
				// during the test share one stub.
				if (mockedRandom != null)
				{
					// If not instance of stable randomanymore, create a new instance of mocked randomer when setting up next testcase run
					global::Utils.Rnd.SetFactory(seed => mockedRandom);
				}
                
				BoardEntities.AI.Behaviour.DebugResetRnd();
				
				if (onSetup != null)
				{
					onSetup();
					// Cleared after use so a rerun of this TestCase does not call setup twice.
					onSetup = null;
				}
                
                
				// Must happen after calling DebugResetRnd() as it will generate random values before onSetup is done
				// If we dont' have any pieces with actions, we succeeded
			}
			
			// A critical error ends the test even when queues remain; the queues are left in
			// place.
			if (piecesWithActions.Count == 0 || context.TestHadCriticalErrors())
			{
				running = false;
				completed = true;

				if (mockedRandom != null)
				{
					// Restores the default seeded factory only when this test swapped it out.
					global::Utils.Rnd.SetFactory(seed => new BrainTestRandom(seed));
				}

				if (onTeardown != null)
				{
					onTeardown();
					onTeardown = null;
				}
				return;
			}

			// If we have no more commands to run, go to next piece
			if (!piecesWithActions[0].HasCommands())
			{
				// Drops the finished queue and returns, so the next queue starts on the following
				// call, one step per call.
				piecesWithActions.RemoveAt(0);
				
				return;
			}


			// OK - we have commands to run for this piece, execute them!
			piecesWithActions[0].ExecuteTest(context);
		}

		/// <summary>
		/// Two cases are equal when test name and scene match; other settings are not compared.
		/// </summary>
		public bool Equals(TestCase other)
		{
			return other != null && other.testName == testName && other.sceneName == sceneName;
		}
    }
}
