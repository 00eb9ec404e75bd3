/*
 * A single play-mode test loads the Startup scene additively with the brain-test flags set. It
 * then polls every five seconds until the test runner has started and finished. The completion
 * callback records success and the full log. The test fails if startup exceeds two minutes, if no
 * callback arrives, or if the runner reports failure.
 */
using UnityEngine;
using System.Collections;
using NUnit.Framework;
using UnityEngine.TestTools;
using UnityEngine.SceneManagement;
using Boardgame.Testing.Impl;
namespace Tests
{
    public class UnityBrainTestRunner
    {
        [UnityTest]
        [Timeout(3600000)] // 1 hour
        public IEnumerator ExecuteBrainTests() //Always return an IEnumerator!
        {
            // Error logs from the game do not fail this test by themselves; the verdict comes only
            // from the runner's success flag and the asserts below.
            LogAssert.ignoreFailingMessages = true;
            string fullTestLog = "";
            bool allTestsSucceeded = false;
            bool testOnCompleteWasCalled = false;

            //Subscribe to onComple
            MotherbrainTestRunner.TestRunnerCallback onComplete = delegate (bool success, string log)
            {
                Log($"Status of Braintest run through, success = {success}");
                allTestsSucceeded = success;
                fullTestLog = log;
                testOnCompleteWasCalled = true;

                Log(fullTestLog);
            };

            // Subscribing before the scene loads means that a completion raised at any point
            // during the run reaches this handler.
            MotherbrainTestRunner.OnCompleteEvent += onComplete;
            TestSuite.testConfiguration = new global::Boardgame.Testing.TestConfig();
            MotherbrainGlobalVars.isRunningBrainTests = true;
            MotherbrainGlobalVars.requestBraintestsSkipPauses = true; //To not wait so long while NK is animating, it is not important for the test to wait for NK.
            Log("Start loading startup scene!");
            SceneManager.LoadScene("Startup", LoadSceneMode.Additive);
            Log("Startup scene loaded!");
            yield return new WaitForSeconds(5f); //Wait 5 seconds in the 
            Log("initil pause 5 seconds done!");
            float startTime = Time.time;
            bool waitingForStartup = true;
            // Exits only once hasStarted is true and isRunning is false. Before the runner starts,
            // the loop keeps waiting even though isRunning is false.
            while (!MotherbrainTestRunner.hasStarted || MotherbrainTestRunner.isRunning)
            {
                if (waitingForStartup)
                {
                    // The two-minute check applies only until isRunning and hasStarted are seen
                    // together. After that, the run is bounded only by the one-hour Timeout.
                    if (Time.time - startTime > 120f) //2 minutes should be plenty of time to do the boot, in an ideal situation it takes 15 seconds.
                    {
                        Assert.Fail("Startup time more than two minutes, boot process probably failed!!");
                    }
                    Log($"Testrunner isRunning {MotherbrainTestRunner.isRunning}, hasStarted: {MotherbrainTestRunner.hasStarted}");
                    if (MotherbrainTestRunner.isRunning && MotherbrainTestRunner.hasStarted)
                    {
                        waitingForStartup = false;
                    }
                }
                yield return new WaitForSeconds(5f);
            }

            Log($"All tests has executed! Took time {(Time.time - startTime)/60f} minutes");
            // The loop can end without the callback having fired, so its absence is checked
            // separately from the success flag.
            if (!testOnCompleteWasCalled)
            {
                Assert.Fail("Did not get the OnComplete event from TestRunner!");
            }

            if (!allTestsSucceeded)
            {
                Assert.Fail($"Tests contained errors!\n{fullTestLog}");
            }
        }

        void Log(string s)
        {
            Debug.Log("<color=#17bcbc> UNITY PLAYTEST --------------</color> " + s);
        }
    }
} // end of namespace
