/*
 * Serves both as the context that test code uses to log and check results and as the lifecycle
 * hooks the runner calls, passing every call on to one TestLogHelper. Each test starts with
 * PrepareNewTest, which resets the description, the error flag and the target piece unless
 * KeepTest was called; ShouldKeepTest reads and clears that keep flag. Every failure goes through
 * CriticalError, which logs a prefixed error and sets the flag that TestHadCriticalErrors reports.
 * Assert methods then throw BrainTestException to abort the test, while Expect methods only record
 * the failure and let the test go on.
 */
using System;
using System.Diagnostics;
using Utils;

namespace Boardgame.Testing.Impl
{
    public class Context : TestContext, TestCaseContext
    {
        private TestLogHelper logger;
        private string testDescription;
        /// <summary>
        /// Set by KeepTest and read-and-cleared by ShouldKeepTest; while it is true, PrepareNewTest
        /// leaves the current test's state in place.
        /// </summary>
        private bool shouldKeepTest;
        /// <summary>
        /// Set by every failure path through CriticalError, and cleared only when PrepareNewTest
        /// actually resets.
        /// </summary>
        private bool hasCriticalError;

        public TestTag.Tag piece { get; private set; }

        public Context(TestLogHelper logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Replaces any earlier callback; TestLogHelper builds the status text and passes it here
        /// whenever the status changes.
        /// </summary>
        public void SetTestStatusUpdateCallback(Action<string> callback)
        {
            this.logger.onStatusUpdate = callback;
        }

        public void PrepareNewTest(TestTag.Tag forPiece)
        {
            // A kept test carries on into this call: the description, error flag and piece stay,
            // and the logger does not start a new numbered test. The flag is not cleared here,
            // only by ShouldKeepTest.
            if (shouldKeepTest)
            {
                return;
            }
            this.testDescription = "";
            this.shouldKeepTest = false;
            this.hasCriticalError = false;
            this.piece = forPiece;
            
            // Bumps the logger's test counter and adds a progress dot, so each reset counts as one
            // test within the case.
            this.logger.StartTest();
        }

        public void SetTestDescription(string message)
        {
            this.testDescription = message;
            this.logger.SetTestDescription(message);
        }

        public void KeepTest()
        {
            this.shouldKeepTest = true;
        }

        public void LogMessage(string message)
        {
            logger.Log(message);
        }

        /// <summary>
        /// Routed to CriticalError, so any logged error fails the test case in the logger and sets
        /// the critical flag.
        /// </summary>
        public void LogError(string errorMessage)
        {
            CriticalError(errorMessage);
        }

        public void CriticalError(string errorMessage)
        {
            // TestLogHelper.LogError marks the whole test case as failed and appends this text to
            // its error summary.
            logger.LogError("**CRITICAL ERROR ** " + errorMessage);
            this.hasCriticalError = true;
        }
        
        public void LoadNewTestScene(String sceneName)
        {
            this.logger.LoadNewTestScene(sceneName);
        }
        public bool TestHadCriticalErrors()
        {
            return this.hasCriticalError;
        }

        /// <summary>
        /// Read-and-clear: a second call returns false unless KeepTest was called again, and
        /// clearing the flag lets the next PrepareNewTest reset normally.
        /// </summary>
        public bool ShouldKeepTest()
        {
            var res = this.shouldKeepTest;
            this.shouldKeepTest = false;
            return res;
        }
        
        public void StartNewTestCase(String testCaseName)
        {
            this.logger.StartNewTestCase(testCaseName);
        }

        
        public void OnTestCaseCompleted()
        {
            this.logger.OnTestCaseCompleted();
        }

        public void OnAllTestsCompleted()
        {
            this.logger.OnAllTestsCompleted();
        }

        /// <summary>
        /// The same object implements both interfaces, so the runner can hand test code this
        /// context without a second object.
        /// </summary>
        public TestContext GetTestContext()
        {
            return this;
        }

        /// <summary>
        /// Returns the logger's full report: the summary, the failure details and the complete
        /// message log.
        /// </summary>
        public string GetFullLog()
        {
            return this.logger.ToString();
        }

        public bool GetAllTestsSucceeded()
        {
            return this.logger.GetAllTestsSucceeded();
        }

        /// <summary>
        /// Equals is called on expected, so expected must not be null. StackFrame(1, true)
        /// describes the caller of this method, giving the file and line of the assert call;
        /// without debug symbols the file name is null and the line is 0. For example, AssertEQ(3,
        /// 4, "hp") fails with "AssertEQ failed =&gt; expected [hp]: 4 actual: 3 :: file(line)".
        /// </summary>
        public void AssertEQ(object actual, object expected, string msg=""){
            if (!expected.Equals(actual)){
                StackFrame callStack = new StackFrame(1, true);
                string failMsg = String.Format("AssertEQ failed => expected [{0}]: {1} actual: {2} :: {3}({4})", msg, expected, actual, callStack.GetFileName(), callStack.GetFileLineNumber());
                // The error is recorded before the throw, so the failure reaches the log even if
                // test code catches the exception.
                CriticalError(failMsg);
                throw new BrainTestException(failMsg);
            }
        }
        
        /// <summary>
        /// Always records a critical error and throws, whatever the current state.
        /// </summary>
        public void Fail(string msg)
        {
            StackFrame callStack = new StackFrame(1, true);
            string failMsg = String.Format("{0} ::{1}({2})", msg, callStack.GetFileName(), callStack.GetFileLineNumber());
            CriticalError(failMsg);
            throw new BrainTestException(failMsg);
        }

        /// <summary>
        /// Compares with a.Equals(b), so a must not be null.
        /// </summary>
        public void AssertNE(object a, object b, string msg = "")
        {
            if (a.Equals(b))
            {
                StackFrame callStack = new StackFrame(1, true);
                string failMsg = String.Format("AssertNE failed [{0}] => {1} == {2} :: {3}({4})", msg, a, b, callStack.GetFileName(), callStack.GetFileLineNumber());
                CriticalError(failMsg);
                throw new BrainTestException(failMsg);
            }
        }

        public void AssertNotNull(object a, string msg = "")
        {
            if (a == null)
            {
                StackFrame callStack = new StackFrame(1, true);
                string failMsg = String.Format("AssertNotNull failed, {0}! Object is null :: {1}({2})", msg, callStack.GetFileName(), callStack.GetFileLineNumber());
                CriticalError(failMsg);
                throw new BrainTestException(failMsg);
            }
        }

        public void AssertTrue(bool actual, string msg)
        {
            if (!actual)
            {
                StackFrame callStack = new StackFrame(1, true);
                String failMsg = String.Format("AssertTrue failed, {0} :: {1}({2})", msg, callStack.GetFileName(), callStack.GetFileLineNumber());
                CriticalError(failMsg);
                throw new BrainTestException(failMsg);
            }
        }

        public void AssertFalse(bool actual, string msg = "")
        {
            if (actual)
            {
                StackFrame callStack = new StackFrame(1, true);
                String failMsg = String.Format("AssertFalse failed, {0} :: {1}({2})", msg, callStack.GetFileName(), callStack.GetFileLineNumber());
                CriticalError(failMsg);
                throw new BrainTestException(failMsg);
            }
        }

        /// <summary>
        /// Same check and message shape as AssertEQ but without throwing, so the test keeps running
        /// and several failures can be collected in one test; expected must not be null.
        /// </summary>
        public void ExpectEQ(object actual, object expected, string msg="")
        {
            if (!expected.Equals(actual))
            {
                StackFrame callStack = new StackFrame(1, true);
                String failMsg = String.Format("ExpectEQ failed [{0}] => expected: {1} actual: {2} :: {3}({4})", msg, expected, actual, callStack.GetFileName(), callStack.GetFileLineNumber());
                CriticalError(failMsg);
            }
        }

        /// <summary>
        /// Calls Equals on expected, so expected must not be null; this fails when the two values
        /// are equal.
        /// </summary>
        public void ExpectNE(object actual, object expected, string msg="")
        {
            if (expected.Equals(actual))
            {
                StackFrame callStack = new StackFrame(1, true);
                string failMsg = String.Format("ExpectNE failed {0} => expected: {1} actual: {2} :: {3}({4})", msg, expected, actual, callStack.GetFileName(), callStack.GetFileLineNumber());
                CriticalError(failMsg);
            }
        }

        /// <summary>
        /// Works like AssertTrue but records the failure without throwing.
        /// </summary>
        public void ExpectTrue(bool actual, string msg="")
        {
            if (!actual)
            {
                StackFrame callStack = new StackFrame(1, true);
                
                String failMsg = String.Format("ExpectTrue failed, {0} :: {1}({2})", msg, callStack.GetFileName(), callStack.GetFileLineNumber());
                CriticalError(failMsg);
            }
        }

        public void ExpectFalse(bool actual, string msg="")
        {
            if (actual)
            {
                StackFrame callStack = new StackFrame(1, true);
                
                String failMsg = String.Format("ExpectFalse failed, {0} :: {1}({2})", msg, callStack.GetFileName(), callStack.GetFileLineNumber());
                CriticalError(failMsg);
            }
        }
    }
}
