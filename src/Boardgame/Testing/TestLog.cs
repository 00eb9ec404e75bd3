/*
 * Records the outcome of each test case as a TestDescr and raises static events so a test panel
 * can follow progress. StartNewTest creates a record, appends it to allTests and makes it current.
 * OnTestCompleted fills in that same record, so the entry in allTests is updated too, and adds it
 * to failedTests on failure. Status text and dots are stored and announced through their own
 * events, and ignored tests are read from TestSuite on each access rather than stored.
 */
using System;
using System.Collections.Generic;
using Boardgame.Testing.Impl;

namespace Boardgame.Testing
{
    //all details related to what has been completed in the log. For individual test cases
    //This information will be send to the test panel to give a feedback on the tests.
    public class TestLog
    {
        public delegate void TestLogEvent(TestLog log);

        /// <summary>
        /// Static events fire for any TestLog instance, and the instance is passed along so
        /// handlers can read its state.
        /// </summary>
        public static event TestLogEvent OnTestStatusUpdated;
        public static event TestLogEvent OnStatusDotsUpdated;
        public static event TestLogEvent OnTestCaseCompleted;
        public static event TestLogEvent OnTestsCompleted;

        public List<TestDescr> allTests { get; private set; }
        public List<TestDescr> failedTests { get; private set; }
        /// <summary>
        /// Builds a new list from TestSuite on every read, with success set to false and the ignore
        /// reason as text.
        /// </summary>
        public List<TestDescr> ignoredTests
        { 
            get
            {
                List<TestDescr> testDescriptions = new List<TestDescr>();
                List<TestCase> cases = TestSuite.GetIgnoredTestCases();
                for (int i = 0; i < cases.Count; i++)
                {
                    testDescriptions.Add(new TestDescr()
                    {
                        testScene = cases[i].sceneName, 
                        testCase = cases[i].testName, 
                        success = false, 
                        text = cases[i].ignoreReason, 
                        ex = null});
                }

                return testDescriptions;
            }
        }

        public int numTests { get => allTests.Count; }
        public int numFailedTests { get => failedTests.Count; }
        public int numIgnoredTests { get => TestSuite.GetIgnoredTestCases().Count; }

        public String statusDots { get; private set; }
        public String statusText { get; private set; }


        public TestDescr currentTest { get; private set; }

        public TestLog()
        {
            this.allTests = new List<TestDescr>();
            this.failedTests = new List<TestDescr>();
            // A placeholder record that is not in allTests, so a completion before any
            // StartNewTest updates only this record.
            this.currentTest = new TestDescr{ testScene = "", testCase = "", success = true, text = "", ex = null};
            statusDots = "";
            statusText = "";
        }

        public void SetStatusDescription(String s)
        {
            this.statusText = s;
            
            OnTestStatusUpdated?.Invoke(this);
        }

        public void SetStatusDots(String s)
        {
            this.statusDots = s;
            
            OnStatusDotsUpdated?.Invoke(this);
        }

        public void StartNewTest(string testScene, string testCase)
        {
            this.currentTest = new TestDescr{ 
                testScene = testScene, 
                testCase = testCase, 
                success = true, 
                text = "", 
                ex = null};
            
            this.allTests.Add(this.currentTest);

            // Clearing the dots also raises OnStatusDotsUpdated.
            SetStatusDots("");
            
            OnTestStatusUpdated?.Invoke(this);
        }

        public void OnTestCompleted(bool wasSuccess, string text, Exception ex = null)
        {
            // Updates the record stored in allTests, since currentTest refers to the same object.
            this.currentTest.success = wasSuccess;
            this.currentTest.text = text;
            this.currentTest.ex = ex;
            
            if(!wasSuccess){
                this.failedTests.Add(this.currentTest);
            }
            
            
            // Case completion is raised before the status update.
            OnTestCaseCompleted?.Invoke(this);
            OnTestStatusUpdated?.Invoke(this);
        }
        
        

        public void OnAllTestsCompleted()
        {
            OnTestsCompleted?.Invoke(this);
        }

        public class TestDescr
        {
            public string testScene;
            public string testCase;
            public bool success;
            public string text;
            public Exception ex;
        }
    }
}
