/*
 * Declares the contracts of a piece test harness. A test case context prepares a test for a tagged
 * piece, starts and completes named cases, loads scenes and gathers a full log. A test context is
 * handed to each PieceTestCommand for logging, errors, assertions and expectations. Each context
 * exposes the piece under test and reports overall success.
 */
namespace Boardgame.Testing.Impl
{
	public delegate void PieceTestCommand(TestContext context);

	public interface TestCaseContext
	{
		void PrepareNewTest(TestTag.Tag forPiece);
		bool TestHadCriticalErrors();
		bool ShouldKeepTest();
		void StartNewTestCase(string testCaseName);
		void OnTestCaseCompleted();
		void OnAllTestsCompleted();
		void LoadNewTestScene(string sceneName);
		string GetFullLog();
		TestTag.Tag piece { get; }
		TestContext GetTestContext();
	}

	public interface TestContext
	{
		void SetTestDescription(string message);
		void KeepTest();
		void LogMessage(string message);
		void LogError(string errorMessage);
		void CriticalError(string errorMessage);
		TestTag.Tag piece { get; }
		void Fail(string msg);
		void AssertEQ(object actual, object expected, string msg = "");
		void AssertNE(object a, object b, string msg = "");
		void AssertNotNull(object a, string msg = "");
		void AssertTrue(bool actual, string msg = "");
		void AssertFalse(bool actual, string msg = "");
		void ExpectEQ(object actual, object expected, string msg = "");
		void ExpectNE(object actual, object expected, string msg = "");
		void ExpectTrue(bool actual, string msg = "");
		void ExpectFalse(bool actual, string msg = "");
		bool GetAllTestsSucceeded();
	}
}
