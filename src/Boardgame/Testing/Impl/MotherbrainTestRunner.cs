/*
 * Drives brain tests as a Unity coroutine on a scene-persistent component. It registers an extra
 * board template, then, for each test case taken from TestSuite, loads the scene, sets up runtime
 * pieces and steps the case's tests until it completes. Between cases it resets shared game state
 * (tweens, request and event queues, tag mapping and the random factory). When TestSuite reports
 * completion, it reports through the context and raises the static OnCompleteEvent with the
 * overall result and the full log text. The static isRunning and hasStarted flags expose the run
 * state, and OnTick is a separate per-frame check that works on a case set through SetNewTestCase.
 */
namespace Boardgame.Testing.Impl
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Boardgame.BoardEntities;
	using Fidelity.UnityMisc;
	using Photon.Pun;
	using Prototyping;
	using UnityEngine;
	using global::Utils;

	public class MotherbrainTestRunner
	{
		private TestCase testCase;
		private BrainTestLevelLoader levelLoader;
		private TestCaseContext context;
		private PersistantCoroutineRunner routineRunner;
		private TestLogHelper testLog;

		/// <summary>
		/// Static, so every handler added by any runner instance is raised when a run finishes.
		/// </summary>
		public static event TestRunnerCallback OnCompleteEvent;
		public static bool isRunning { get; private set; } = false;
		public static bool hasStarted { get; private set; } = false;

		public MotherbrainTestRunner(
			TestCaseContext context, 
			BrainTestLevelLoader levelLoader, 
			TestLogHelper testLog,
			Action<string> callback)
		{
			this.context = context;
			this.levelLoader = levelLoader;
			this.testLog = testLog;

			// Only the log text reaches the callback; the success flag is dropped.
			OnCompleteEvent += (success, msg) =>
			{
				callback?.Invoke(msg);
			};
		}
		
		public void ExecuteTestRunner()
		{
			MotherbrainGlobalVars.isRunningBrainTests = true;
			if(MotherbrainGlobalVars.requestBraintestsSkipPauses || AlmeTo.Config.Bool("brainTestsSkipPauses", false))
			{
				BrainTest.SkipPauses = true;
			}
			
			// A second call stops the previous runner's coroutines and removes its component
			// before a new one is created.
			if (routineRunner != null)
			{
				AbortTestRunner();
			}
			
			this.routineRunner = RG.AddScenePersistantComponent<PersistantCoroutineRunner>();
			this.routineRunner.StartCoroutine(TestRunnerCoroutine());
		}

		

		/**
		 * This should abort execution and remove persistant runner
		 */
		public void AbortTestRunner()
		{
			// Stopping the coroutines ends the test loop at once; Destroy then removes only the
			// runner component, not its GameObject.
			routineRunner.StopAllCoroutines();
			UnityEngine.Object.Destroy(routineRunner);
		}

		public class PersistantCoroutineRunner : MonoBehaviourPun { }

		public delegate void TestRunnerCallback(bool success, String log);

		private IEnumerator TestRunnerCoroutine()
		{
			hasStarted = true;
			isRunning = true;
			// The time scale comes from config with a default of 1, and it is set back to 1 when
			// the loop ends.
			Time.timeScale = AlmeTo.Config.Int("brainTestTimeScale", 1);

			//Add a dummy board game object to the game - this enables the built-in game management, e.g. restarting level, player turns.
			// but the game board location are not marked in the game tiles
			var existingTemplates = BoardPieceRegistry.Instance.boardPieces;
			// Copies the registry's template array into an array one slot larger; with 5 existing
			// templates the new array has 6, and the test board template goes in index 5.
			var newTemplateList = new BoardPieceMap[existingTemplates.Length + 1];
			for (int i = 0; i < existingTemplates.Length; i++)
			{
				newTemplateList[i] = existingTemplates[i];
			}

			newTemplateList[newTemplateList.Length - 1] = new BoardPieceMap()
			{
				gameObject = TestSuite.testConfiguration.testBoardGameTemplatePiece,
				id = DataKeys.BoardPieceId.None,
			};


			BoardPieceRegistry.Instance.boardPieces = newTemplateList;
			// The lookup table is rebuilt because the array was replaced.
			BoardPieceRegistry.Instance.ReGenerateLookupTable();
			
			while (!TestSuite.TestsComplete())
			{
				BrainTest.gameContext.pieceAndTurnController.GameOver = false;
				var testCase = TestSuite.GetNextTestCase();
				var nextSceneName = TestSuite.GetNextSceneToLoad(testCase);
				// During scene loading the factory ignores the requested seed, so every generator
				// created while loading uses seed 1 and each scene sets up the same way on every
				// run.
				Rnd.SetFactory(seed => new BrainTestRandom(1));
				
				// Yielding a started coroutine waits until the scene load finishes; the extra null
				// yield gives the loaded scene one frame before setup.
				yield return this.routineRunner.StartCoroutine(LoadNextScene(nextSceneName));
				yield return null;
				
				// A null test case still loads its scene but runs nothing.
				if (testCase != null)
				{
					context.PrepareNewTest(TestTag.Tag.CurrentPiece);
					context.StartNewTestCase(testCase.testName);
					DisableEnemyAI(testCase.disableAI);
					var root = Find.ChildTransformByName("TestRunner", levelLoader.transform, "/LevelAssets");
					// A BrainTestException from piece setup is logged as a critical error with the
					// scene and case names, and the case still runs.
					try
					{
						testCase.TryInstantiateRuntimePieces(root);
					}catch(BrainTestException e)
					{
						context.GetTestContext().LogError(e.Message + " :: " + testCase.sceneName + "/" + testCase.testName);
						var hadCriticalErrors = context.TestHadCriticalErrors();
					}
					
					// After setup, generators get the seed they are created with.
					Rnd.SetFactory(seed =>  new BrainTestRandom(seed));

					BrainTest.gameContext.pieceAndTurnController.OnLevelLoaded();
					while (!testCase.completed)
					{
						// A test step runs only while the game is idle, and at most one step runs
						// per frame.
						while (TestingComponent.gameIsProcessingActions)
						{
							yield return null;
						}

						testCase.RunNextTest(context);
						yield return null;
					}

					context.OnTestCaseCompleted();
					// Clears tweens, queued requests, the tag mapping and events, and drops the
					// random factory, so state from this case does not carry into the next one.
					LeanTween.cancelAll(true);
					TestingComponent.ClearRequestQueue();
					TestTagMapping.Clear();
					SerializableEventQueue.ClearEventQueue();
					Rnd.Factory = null;
				}
			}

			context.OnAllTestsCompleted();

			if (OnCompleteEvent != null)
			{
				Debug.Log("ON ALL TESTS COMPLETED - did all succeed? " + this.testLog.GetAllTestsSucceeded());
				OnCompleteEvent(this.testLog.GetAllTestsSucceeded(), this.testLog.ToString());
			}

			this.routineRunner.StopAllCoroutines();
			isRunning = false;
			Time.timeScale = 1;
		}

		IEnumerator LoadNextScene(string sceneName)
		{
			// A null or empty scene name returns without loading, and the caller goes on as if
			// loading had finished.
			if (string.IsNullOrEmpty(sceneName))
			{
				//this should never happen!!
				yield break;
			}

			var isLoaded = false;
			this.context.LoadNewTestScene(sceneName);
			this.levelLoader.SetSingleLevelToLoadNext(sceneName);
			levelLoader.GetLevelSequence().StartSequence();
			// The callback captures isLoaded; the loop below polls it once per frame until the
			// level loader reports that the level has started.
			this.levelLoader.BrainTests_StartNextLevel(() =>
			{
				isLoaded = true;
			});
			

			while (!isLoaded)
			{
				yield return null;
			}
		}

		private void DisableEnemyAI(bool doDisable)
		{
			SerializableEventQueue.disableEnemyAI = doDisable;
		}

		public void SetNewTestCase(TestCase testCase)
		{
			this.testCase = testCase;
		}

		/// <summary>
		/// Runs only while tests run, the game is running and no actions are being processed; it
		/// reads the case given to SetNewTestCase, not the one the coroutine is running.
		/// </summary>
		public void OnTick()
		{
			if (!isRunning)
				return;
			if (!BrainTest.gameContext.pieceAndTurnController.GameIsRunning)
				return;
			if (TestingComponent.gameIsProcessingActions)
				return;
			if (testCase.completed)
			{
				context.OnTestCaseCompleted();
				return;
			}

			if (!testCase.running)
			{
				context.StartNewTestCase(testCase.testName);
				SerializableEventQueue.disableEnemyAI = testCase.disableAI;
			}
		}
	}
}
