// Stand-in for the Unity engine (UnityEngine.Assertions): plain working replacement.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        readonly string m_UserMessage;
        public AssertionException(string message, string userMessage) : base(message) { m_UserMessage = userMessage; }
        public override string Message => m_UserMessage == null ? base.Message : base.Message + "\n" + m_UserMessage;
    }

    /// <summary>
    /// Every call here always runs its check. In Unity these methods carry the Conditional
    /// attribute for UNITY_ASSERTIONS, so calls to them are stripped from builds without that
    /// symbol.
    /// </summary>
    public static class Assert
    {
        public static bool raiseExceptions = true;

        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.unityLogger.Log(LogType.Assert, (object)("Assertion failure. " + message + (userMessage == null ? "" : "\n" + userMessage)));
        }

        public static void IsTrue(bool condition) => IsTrue(condition, null);
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False\nExpected: True", message); }
        public static void IsFalse(bool condition) => IsFalse(condition, null);
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True\nExpected: False", message); }

        public static void IsNull<T>(T value) where T : class => IsNull(value, null);
        public static void IsNull<T>(T value, string message) where T : class
        {
            bool isNull = value is Object o ? o == null : value == null;
            if (!isNull) Fail("Value was not Null\nExpected: Value was Null", message);
        }
        public static void IsNull(Object value, string message) { if (value != null) Fail("Value was not Null\nExpected: Value was Null", message); }

        public static void IsNotNull<T>(T value) where T : class => IsNotNull(value, null);
        public static void IsNotNull<T>(T value, string message) where T : class
        {
            bool isNull = value is Object o ? o == null : value == null;
            if (isNull) Fail("Value was Null\nExpected: Value was not Null", message);
        }
        public static void IsNotNull(Object value, string message) { if (value == null) Fail("Value was Null\nExpected: Value was not Null", message); }

        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);
        public static void AreEqual<T>(T expected, T actual, string message) => AreEqual(expected, actual, message, EqualityComparer<T>.Default);
        public static void AreEqual<T>(T expected, T actual, string message, IEqualityComparer<T> comparer)
        {
            bool eq = expected is Object e && actual is Object a ? e == a : comparer.Equals(actual, expected);
            if (!eq) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
        }
        public static void AreEqual(Object expected, Object actual, string message) { if (expected != actual) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message); }

        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);
        public static void AreNotEqual<T>(T expected, T actual, string message) => AreNotEqual(expected, actual, message, EqualityComparer<T>.Default);
        public static void AreNotEqual<T>(T expected, T actual, string message, IEqualityComparer<T> comparer)
        {
            if (comparer.Equals(actual, expected)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
        }
        public static void AreNotEqual(Object expected, Object actual, string message) { if (expected == actual) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message); }

    }
}
