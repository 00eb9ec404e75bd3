/*
 * Collects the text of a brain test run and the status shown while it runs, and feeds a TestLog
 * with per-case results. Calls follow a lifecycle: LoadNewTestScene; then, for each case,
 * StartNewTestCase, StartTest, SetTestDescription, Log and LogError, then OnTestCaseCompleted; and
 * finally OnAllTestsCompleted. Every message goes into a StringBuilder and to the Unity console.
 * Between the first scene load and the end of the run it also listens to Unity's log and copies
 * errors, exceptions and asserts with their stack traces into the same builder. The status line
 * passed to onStatusUpdate joins the completed-case history, the current line and the progress
 * dots, and ToString turns everything into a final report.
 */
using System;
using System.Text;

namespace Boardgame.Testing
{
    public class TestLogHelper
    {
        /// <summary>
        /// The full log of every message and every captured Unity error, appended at the end of the
        /// report.
        /// </summary>
        private StringBuilder sb;
        
        private string currentTestScene;
        
        private string currentTestCase;
        
        private string currentTestDescription;

        /// <summary>
        /// Counts StartTest calls across the whole run and is never reset.
        /// </summary>
        private int testId;
        
        /// <summary>
        /// The value of testId when the current case started, used to count the tests inside that
        /// case.
        /// </summary>
        private int testCaseStartId;
        private string statusHistory="";
        private string statusLine="";
        private string statusDots="";
        public Action<string> onStatusUpdate;
        
        /// <summary>
        /// Set by any LogError in the current case; it decides between FAIL and SUCCESS at
        /// completion.
        /// </summary>
        private bool statusFailed;

        /// <summary>
        /// All error messages of the current case, separated by newlines.
        /// </summary>
        private string errorText;

        private bool isListeningForErrors;
        
        private TestLog log;

        public TestLogHelper()
        {
            sb = new StringBuilder();
            log = new TestLog();
        }
        
        public void LoadNewTestScene(String sceneName)
        {
            // Because of the guard in ListenForErrors, loading several scenes subscribes only
            // once.
            ListenForErrors(true);
            this.currentTestScene = sceneName;
            this.currentTestCase = "";
            this.currentTestDescription = "";
            this.statusDots = "";
            SetStatusLine("Scene: " + sceneName);
            LogInternal("Load new Test Scene: " + sceneName);
        }

        public void FoundNewTestCase(String name)
        {
            LogInternal("Found new TestCase --> " + this.currentTestScene + "/" + name);
        }
        

        public void StartNewTestCase(String testName)
        {
            // Case names are scene-qualified: scene Arena and test Push give Arena/Push.
            this.currentTestCase = this.currentTestScene + "/" + testName;
            this.currentTestDescription = "";

            this.testCaseStartId = this.testId;
            this.statusDots = "";
            this.statusFailed = false;
            this.errorText = "";
            
            SetStatusLine(testName);
            LogInternal("Start new test case: " + this.currentTestCase);

            //new stuff
            log.StartNewTest(currentTestScene, testName);
        }
        
        public void OnTestCaseCompleted()
        {
            // The number of StartTest calls during this case: if testId was 7 at the start and is
            // 10 now, the history line reads Arena/Push:SUCCESS (3).
            var testNumber = this.testId - this.testCaseStartId;
            string succStr = this.statusFailed ? "FAIL" : "SUCCESS";
            AppendStatusHistory(String.Format("{0}:{1} ({2})", currentTestCase, succStr, testNumber));
            LogInternal("Test Case completed: " + this.currentTestCase);
            // Messages logged after completion and before the next case carry this name.
            this.currentTestCase = "no test case";
            
            //new stuff
            var successFlag = !this.statusFailed;
            // A case passes only when no LogError happened in it, and errorText becomes its
            // failure text.
            log.OnTestCompleted(successFlag, this.errorText);
        }

        public void OnAllTestsCompleted()
        {
            SetStatusLine("All tests completed");
            LogInternal("All tests completed!");
            
            ListenForErrors(false);
            
            //new stuff
            log.OnAllTestsCompleted();
        }

        public void StartTest()
        {
            // The default description until SetTestDescription is called: the 8th test of the run,
            // inside Arena/Push, is Arena/Push/test#8.
            this.testId++;
            this.currentTestDescription = this.currentTestCase + "/test#" + this.testId;
            AddStatusDot(".");
        }

        public void SetTestDescription(String description)
        {
            // For example, Arena/Push/moves left#8, where the number is the run-wide test count.
            this.currentTestDescription = this.currentTestCase + "/" + description + "#"+ this.testId;
            SetStatusLine(this.currentTestDescription);
            LogInternal("Action executing set description: " + this.currentTestDescription);
            
            //new stuff
            log.SetStatusDescription(description);
        }
        
        public void Log(String message, bool isError = false)
        {
            LogInternal(this.currentTestDescription + " :: " + message, isError);
        }

        public void LogError(String message)
        {
            this.statusFailed = true;
            // A red F takes the place of the usual dot, using Unity rich-text color tags.
            AddStatusDot("<color=red>F</color>");
            Log("<color=red>## ERROR ## </color>" + message, true);
            // Separates messages after the first, so errorText holds one message per line.
            if(errorText != ""){
                errorText += "\n";
            }

            errorText += message;
        }

        private void LogInternal(String message, bool isError = false)
        {
            this.sb.AppendLine(message);

            var msg = "<color=magenta>UNITTEST--  " + message + "</color>";
            if (isError)
            {
                // While error listening is on, OnError also sees this LogError call, so the
                // wrapped message and its stack trace are added to sb as well.
                UnityEngine.Debug.LogError(msg);
            }else
            {
                UnityEngine.Debug.Log(msg);
            }
        }

        public bool GetAllTestsSucceeded()
        {
            // Counts only recorded failures; ignored tests do not make this false.
            return this.log.failedTests.Count == 0;
        }
        public override string ToString()
        {
            var allTests = this.log.allTests;
            // Ignored cases come straight from TestSuite, not from the TestLog lists.
            var ignoredTests = TestSuite.GetIgnoredTestCases();

            var testSuccLog = new StringBuilder();
            var testFailLog = new StringBuilder();
            var testIgnoredLog = new StringBuilder();
            var failureDetailsLog = new StringBuilder();
            
            //generate summary of failed tests and generate full test descr
            for (int i = 0; i < allTests.Count; i++)
            {
                // Each test goes into either the success list or the failure list; a failure also
                // gets a details block with its error text and exception.
                var target = (allTests[i].success ? testSuccLog : testFailLog);
                target.Append((allTests[i].success ? "[S]  " : "[F]  "));
                target.Append(allTests[i].testScene);
                target.Append("/");
                target.Append(allTests[i].testCase);
                target.Append("\n");

                if (!allTests[i].success)
                {
                    failureDetailsLog.Append("\n\n####### Failed Test   ");
                    failureDetailsLog.Append(allTests[i].testScene);
                    failureDetailsLog.Append("/");
                    failureDetailsLog.Append(allTests[i].testCase);
                    failureDetailsLog.Append(" #########\n");
                    failureDetailsLog.Append(allTests[i].text);
                    failureDetailsLog.Append("\n");
                    failureDetailsLog.Append(allTests[i].ex);
                    failureDetailsLog.Append("\n---------------------\n");
                }
            }
            
            //generate summary of ignored tests.
            for (int i = 0; i < ignoredTests.Count; i++)
            {
                var test = ignoredTests[i];
                testIgnoredLog.Append("[i]  ");
                testIgnoredLog.Append(test.sceneName);
                testIgnoredLog.Append("/");
                testIgnoredLog.Append(test.testName);
                testIgnoredLog.Append("\n");
                failureDetailsLog.Append("\n\n####### Ignored Test   ");
                failureDetailsLog.Append(test.sceneName);
                failureDetailsLog.Append("/");
                failureDetailsLog.Append(test.testName);
                failureDetailsLog.Append(" #########\n");
                failureDetailsLog.Append("Reason: ");
                failureDetailsLog.Append(test.ignoreReason);
                failureDetailsLog.Append("\n---------------------\n");
            }
            
            // The first line reads, for example, "Number of tests Executed: 12, ignored: 1,
            // failed: 2".
            var summary = new StringBuilder();
            
            
            //generate summary

            summary.AppendLine(String.Format("Number of tests Executed: {0}, ignored: {1}, failed: {2}",
                allTests.Count,
                log.ignoredTests.Count,
                this.log.failedTests.Count
            ));


            // The failed and ignored sections appear only when they are non-empty; the succeeded
            // heading is always written, followed by the failure and ignored details and then the
            // full log.
            if (testFailLog.Length > 0)
            {
                summary.AppendLine("Failed Test(s)");
                summary.Append(testFailLog);
                summary.Append("\n");
                
            }

            if (testIgnoredLog.Length > 0)
            {
                summary.AppendLine("Ignored Test(s)");
                summary.Append(testIgnoredLog);
                summary.Append("\n");
            }

            summary.AppendLine("Succeeded Test(s)");
            summary.Append(testSuccLog);
            summary.Append(failureDetailsLog);
            summary.Append("\n\n\n\n######################\n### Full Log below ###\n######################\n\n\n\n\n");
            
            //append the detailed log
            summary.Append(this.sb);
            
            return summary.ToString();
        }

        private void SetStatusLine(String s)
        {
            this.statusLine = s;
            UpdateStatusLine();
        }
        
        private void AddStatusDot(String s)
        {
            this.statusDots += s;
            UpdateStatusLine();
            
            log.SetStatusDots(this.statusDots);
        }

        private void AppendStatusHistory(String s)
        {
            statusHistory += s + "\n";
            UpdateStatusLine();
        }

        private void UpdateStatusLine()
        {
            if (onStatusUpdate != null)
            {
                // Example: history "Arena/Push:SUCCESS (3)" plus newline, line "Arena/Pull" and
                // dots ".." give three lines ending in [..].
                String line = this.statusHistory + this.statusLine + "\n" + "["+this.statusDots+"]";
                onStatusUpdate(line);
            }
        }

        private void ListenForErrors(bool shouldListen)
        {
            // Returns early when the state is unchanged, so the handler is never added twice and
            // never removed when it is absent.
            if (shouldListen == isListeningForErrors)
            {
                return;
            }
            
            this.isListeningForErrors = shouldListen;
            if (isListeningForErrors)
            {
                //add listener
                UnityEngine.Application.logMessageReceived += this.OnError;
            }else
            {
                UnityEngine.Application.logMessageReceived -= this.OnError;
            }
        }

        private void OnError(string condition, string stacktrace, UnityEngine.LogType type)
        {
            // Warnings and plain log messages are ignored.
            if (type == UnityEngine.LogType.Error || 
                type == UnityEngine.LogType.Exception || 
                type == UnityEngine.LogType.Assert)
            {
                sb.AppendLine(condition);
                sb.AppendLine(stacktrace);
            }
        }
    }
}
