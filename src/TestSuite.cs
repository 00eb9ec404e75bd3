using System.Collections.Generic;
using System.Linq;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using UnityEngine;

/// <summary>
/// Runs inside UnityEditor, Handles reporting for all tests AND provides call-in points for running tests within the game.
/// All tests are run from the first scene in the build.
/// </summary>
public class TestSuite
{
    /// <summary>
    /// Shared across all static calls; TryAddTestCase reads it without a null check, so it must be
    /// assigned before any test case is added.
    /// </summary>
    public static TestConfig testConfiguration;
    private static List<TestCase> testCases = new List<TestCase>();     // list of all test scenarios for execution

    private static string[] testScenes;         // list of all test scenes to load, configured once a CI run begins.
    private static int currentTestScene;
    private static int currentlyExecutingForNumPlayers;
    private static bool testSuiteCompleted;
    private static TestingComponent testComp;

    #region Static methods
    public static bool IsMasterTester() { return testConfiguration != null && testConfiguration.isMasterTester; }

    /// <summary>
    /// Within game execution, Called once for each new level load
    /// </summary>
    public static void Init(string[] testScenes, int numPlayers)
    {
        TestSuite.testScenes = testScenes;
        currentlyExecutingForNumPlayers = numPlayers;
        currentTestScene = 0;
        testSuiteCompleted = false;
    }

    public static void TryAddTestCase(TestCase testCase)
    {
        // Only the master tester collects test cases; other clients keep an empty list.
        if (testConfiguration.isMasterTester == false) { return; }
        // Duplicates are detected through TestCase.Equals, so adding the same case twice keeps
        // only the first instance.
        if (testCases.Find(item => item.Equals(testCase)) == null)
        {
            testCases.Add(testCase);
        }
    }

    public static List<TestCase> GetIgnoredTestCases()
    {
        List<TestCase> result = new List<TestCase>();
        for (int i = 0; i < testCases.Count; i++)
        {
            if (testCases[i].ignored)
            {
                result.Add(testCases[i]);
            }
        }
        return result;
    }

    /// <summary>
    /// Within game execution
    /// </summary>
    public static TestCase GetNextTestCase()
    {
        Debug.Log($"<color=blue>~~~~~~Get next test case with numClients: {currentlyExecutingForNumPlayers}</color>");

        // Look for next test case with matching player numbers
        TestCase result = GetTestCaseForNumPlayers(currentlyExecutingForNumPlayers);
        if (result != null)  // Found
        {
            Debug.Log($"<color=blue>~~~~~~Found test case with corr numPlayers {result.testName}, numPl: {result.minRequiredPlayers}</color>");
            return result;
        }

            // No corresponding test case, check if new level available
        bool loadNewLevel = currentTestScene < testScenes.Length;
        Debug.Log($"<color=blue>~~~~~~Could not find testCase with numPlayers, load new scene? {loadNewLevel}</color>");
        if (loadNewLevel)
        {
            return null;
        }
        
            // No new scenes, we must deal with current number of players, remove 'surplus'
        currentlyExecutingForNumPlayers--;
        Debug.Log($"<color=blue>~~~~~~Disconnect client and keep executing: {currentlyExecutingForNumPlayers}</color>");
        // Only the client in the highest slot is asked to leave, and no disconnect is requested
        // once the count falls to 0.
        if (currentlyExecutingForNumPlayers > 0 && PlayerHub.Players.Count > 0)
        {
            PlayerHub.PlayerData playerData = PlayerHub.GetPlayerDataBySlot(PlayerHub.Players.Max(playerData => playerData.Slot));
            Debug.Log($"<color=blue>~~~~~~Disconnect player: {playerData.PlayerId}</color>");
            TestingComponent.RequestClientDisconnectFromTest(playerData.PlayerId);
        }

        if (currentlyExecutingForNumPlayers > 0)
        {
            return GetNextTestCase();
        }

        testSuiteCompleted = true;
        return null;
    }

    /// <summary>
    /// Returns the first match in insertion order; a case counts only when its player count is
    /// exactly equal, not when more players are present.
    /// </summary>
    private static TestCase GetTestCaseForNumPlayers(int numPlayers)
    {
        for (int i = 0; i < testCases.Count; i++)
        {
            if (!testCases[i].completed && testCases[i].minRequiredPlayers == numPlayers && !testCases[i].ignored)
            {
                return testCases[i];
            }
        }
        return null;
    }

    /// <summary>
    /// With a test case this returns its scene and does not advance the scene cursor; with null it
    /// consumes the next scene, and it returns an empty string once all scenes are used.
    /// </summary>
    public static string GetNextSceneToLoad(TestCase testCase)
    {
        if (testCase != null) { return testCase.sceneName; }
        
        if (currentTestScene < testScenes.Length)
        {
            return testScenes[currentTestScene++];
        }
        return "";
    }

    public static bool TestsComplete() { return testSuiteCompleted; }
    #endregion
}
