/*
 * Draws an on-screen test log that mirrors the progress reported through TestLog's static events.
 * Awake subscribes the handlers, and each one copies counts and text into fields or prepends a
 * line to them, newest first. OnGUI then draws those fields every frame inside a resizable window.
 * When the tests complete, the summary handler runs first because it was subscribed first, and
 * RemoveListeners then unhooks every handler, itself included.
 */
using System;
using System.Collections.Generic;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using UnityEngine;

namespace Boardgame.Testing {
	[ExecuteInEditMode]
	public class TestGUI : MonoBehaviour {
		/// <summary>
		/// Serialized so the scroll position survives while the window is redrawn.
		/// </summary>
		[SerializeField] private Vector2 scrollPos = Vector2.zero;

		private float guiHeight = default;

		private string statusDots = "";
		private string testDescription = "";

		private string currentTestScene = "None";
		private string currentTestCase = "None";

		private string allTestsStatus = "";
		private string failedTestsStatus = "";
		private string allIgnoredStatuses = "";
		private List<string> ignoredTestNames = new List<string>();

		private int numTestsRun = default;
		private int numTestsFailed = default;
		private int numTestsIgnored = default;

		private bool testsRunning = default;
		private float startTime = default;
		private float totalTime = default;
		private bool hideTestInfoBox = default;

		private enum ShowCategory {
			All, Failed, Ignored
		}

		private ShowCategory showStatusForAll = default;

		private void Awake() {
			TestLog.OnTestStatusUpdated += OnTestStatusUpdated;
			TestLog.OnTestCaseCompleted += OnTestCaseCompleted;
			TestLog.OnStatusDotsUpdated += OnStatusDotsUpdated;
			TestLog.OnTestsCompleted += OnAllTestsCompleted;
			// Subscribed after OnAllTestsCompleted, so the final summary is written before the
			// handlers are removed.
			TestLog.OnTestsCompleted += RemoveListeners;
		}

		private void RemoveListeners(TestLog log) {
			TestLog.OnTestStatusUpdated -= OnTestStatusUpdated;
			TestLog.OnTestCaseCompleted -= OnTestCaseCompleted;
			TestLog.OnStatusDotsUpdated -= OnStatusDotsUpdated;
			TestLog.OnTestsCompleted -= OnAllTestsCompleted;
			TestLog.OnTestsCompleted -= RemoveListeners;
		}

		private void OnAllTestsCompleted(TestLog log) {
			currentTestScene = "All tests completed";
			currentTestCase = $"failed: {numTestsFailed}, ignored: {log.numIgnoredTests}";
			statusDots = "";
			testDescription = "";
			testsRunning = false;
			// Freezes the elapsed time so the label stops counting once all tests are done.
			totalTime = Time.unscaledTime - startTime;
		}

		private void OnTestStatusUpdated(TestLog log) {
			currentTestScene = log.currentTest.testScene;
			currentTestCase = log.currentTest.testCase;
			numTestsRun = log.numTests;
			numTestsFailed = log.numFailedTests;
			testDescription = log.statusText;
			// Only the first status update after an idle period starts the timer, so the total
			// covers the whole run.
			if (!testsRunning) {
				startTime = Time.unscaledTime;
			}
			testsRunning = true;
		}

		private void OnTestCaseCompleted(TestLog log) {
			var currTest = log.currentTest;
			bool success = currTest.success;
			string opener = (success ? "<color=green>[S]</color>" : "<color=red>[F]</color>");
			string newInfo = $"{opener} {currTest.testScene} / {currTest.testCase}" + "\n";
			// Prepending keeps the newest result at the top; failed entries also keep the test's
			// text for the Failed view.
			allTestsStatus = newInfo + allTestsStatus;
			if (!success) {
				failedTestsStatus = newInfo + currTest.text + "\n\n" + failedTestsStatus;
			}

			var numIgnored = log.numIgnoredTests;
			// The ignored list is rebuilt only when the count changes, from the first
			// numTestsIgnored entries of the suite's ignored cases.
			if (numIgnored != numTestsIgnored) {
				numTestsIgnored = numIgnored;
				allIgnoredStatuses = "";
				var allIgnoredTests = TestSuite.GetIgnoredTestCases();
				for (int i = 0; i < numTestsIgnored; i++) {
					var ignoredTest = allIgnoredTests[i];
					string ignoredName = $"{ignoredTest.sceneName} / {ignoredTest.testName}";
					allIgnoredStatuses += $"Ignored test: {ignoredName}\nreason: {ignoredTest.ignoreReason}\n\n";
					// The name set stops an ignored test from being prepended twice: if the count
					// goes from 1 to 2, both are re-listed in allIgnoredStatuses but only the new
					// one gets an [i] line.
					if (!ignoredTestNames.Contains(ignoredName)) {
						ignoredTestNames.Add(ignoredName);
						allTestsStatus = "<color=yellow>[i]</color> " + ignoredName + "\n" + allTestsStatus;
					}
				}
			}
		}

		private void OnStatusDotsUpdated(TestLog log) {
			statusDots = log.statusDots;
			if (string.IsNullOrEmpty(statusDots)) {
				// Indicates that a test case was completed.
				testDescription = "";	// No text displayed about the currently running test when it's finished.
			}
		}

		private void OnGUI() {
			// Height is a third of the screen with a 350 pixel floor, so a 900 pixel screen gives
			// 350 and a 1440 pixel screen gives 480; hiding shrinks it to 10.
			guiHeight = Screen.height / 3;
			guiHeight = guiHeight < 350 ? 350 : guiHeight;
			var halfScreenWidth = Screen.width / 2;
			if (hideTestInfoBox) {
				guiHeight = 10;
			}

			GUI.Box(new Rect(0, 0, halfScreenWidth, guiHeight), "");
			GUILayout.Window(0, new Rect(0, 0, halfScreenWidth, guiHeight), WindowContent, "Test log");
		}

		private void WindowContent(int id) {
			// The toggle is drawn before the early return so it stays clickable while the rest is
			// hidden.
			hideTestInfoBox = GUILayout.Toggle(hideTestInfoBox, "Hide info");
			if (hideTestInfoBox) {
				return;
			}

			GUILayout.Label($"<b>Current test:\n<color=yellow>{currentTestScene} / <color=orange>{currentTestCase}</color></color></b>");
			GUILayout.Label(testDescription ?? "");

			GUILayout.Label($"[<color=green>{statusDots}</color>]", GUILayout.Height(40));

			var failedColor = numTestsFailed > 0 ? "<color=red>" : "<color=green>";
			var ignoredColor = numTestsIgnored > 0 ? "<color=yellow>" : "<color=green>";
			
			// Shows live time while tests run and the frozen total afterwards.
			var usedTime = testsRunning ? Time.unscaledTime - startTime : totalTime;
			var timeStr = $"{usedTime:F1}";
			GUILayout.Label($"<color=green>Num tests: {numTestsRun},</color> {failedColor}num failed: {numTestsFailed}</color>, {ignoredColor}ignored: {numTestsIgnored}</color>. Total time: {timeStr}");

			GUILayout.BeginHorizontal();
			// Writes straight into the shared flag each frame, so the toggle controls pause
			// skipping for the running tests.
			BrainTest.SkipPauses = GUILayout.Toggle(BrainTest.SkipPauses, "Quick Play");
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			{
				if (GUILayout.Button("Show All")) {
					showStatusForAll = ShowCategory.All;
				}
				if (GUILayout.Button("Show Failed")) {
					showStatusForAll = ShowCategory.Failed;
				}
				if (GUILayout.Button("Show Ignored")) {
					showStatusForAll = ShowCategory.Ignored;
				}
			}
			GUILayout.EndHorizontal();

			GUILayout.Space(10);

			scrollPos = GUILayout.BeginScrollView(scrollPos);
			switch (showStatusForAll) {
				case ShowCategory.All:
					GUILayout.Label(allTestsStatus);
					break;
				case ShowCategory.Failed:
					GUILayout.Label(failedTestsStatus);
					break;
				case ShowCategory.Ignored:
					GUILayout.Label(allIgnoredStatuses);
					break;
			}
			GUILayout.EndScrollView();
		}
	}
}
