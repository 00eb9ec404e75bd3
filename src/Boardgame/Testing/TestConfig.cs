/*
 * Holds the settings for a brain test run: flags parsed from the command line, a lazily scanned
 * list of test scenes, and a cursor over a separate list of scene names set by SetTestScenes.
 */
using System;
using Boardgame.BoardEntities;
using DataKeys;
using UnityEngine;
using Utils;

namespace Boardgame.Testing {
	public class TestConfig {
		private string[] testScenes;
		private string[] testSceneNames = default;
		private int currentScene = default;

		public bool isTestingClient { get; private set; }
		public string clientName { get; private set; }
		public bool isMasterTester { get; private set; }
		public int numClients { get; private set; }
		public bool debugAutoStart { get; private set; }

		public GameObject testBoardGameTemplatePiece = default;

		public string[] GetTestScenes() {
			if (testScenes == null) {
				testScenes = GetScenes.InFolder("Assets/RG/Scenes/BrainTests/TestScenes");
			}
			return testScenes;
		}

		public static TestConfig ParseCommandLineArgs(string[] args) {
			TestConfig testConfig = new TestConfig();
			for (int i = 0; i < args.Length; i++) {
				// Each argument is lowercased before matching, so the stored client name is
				// lowercase too, and the flags use |= so a later argument never clears one that is
				// already set.
				var arg = args[i].ToLower();
				testConfig.isTestingClient |= arg == "test";
				testConfig.isMasterTester |= arg == "master";
				if (arg.StartsWith("name=")) {
					testConfig.clientName = arg.Substring("name=".Length);
				}
				testConfig.numClients = 2;
			}
			return testConfig;
		}

		public TestConfig SetIsMasterTester(int withNumClients) {
			isMasterTester = true;
			numClients = withNumClients;
			return this;
		}

		/// <summary>
		/// Filling testScenes here makes GetTestScenes return just this scene and skip the folder
		/// scan.
		/// </summary>
		public TestConfig RunSingleScene(string sceneName, int numClients = 1) {
			debugAutoStart = true;
			isMasterTester = true;
			this.numClients = numClients;
			testScenes = new[] { sceneName };
			return this;
		}

		public void SetTestScenes(string[] testSceneNames) {
			this.testSceneNames = testSceneNames;
			currentScene = 0;
		}

		public bool HasMoreScenes() {
			return testSceneNames.Length > currentScene;
		}

		/// <summary>
		/// Advances before reading: with names [a, b], CurrentScene gives a, NextScene gives b, and
		/// a second NextScene gives "" while HasMoreScenes turns false; SetTestScenes must run
		/// first.
		/// </summary>
		public string NextScene() {
			currentScene++;
			if (currentScene < testSceneNames.Length) {
				return testSceneNames[currentScene];
			}
			return "";
		}

		public string CurrentScene() {
			return testSceneNames[currentScene];
		}
	}
}
