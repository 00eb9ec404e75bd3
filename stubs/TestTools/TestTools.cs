// Stand-in for the Unity Test Framework (UnityEngine.TestTools): the attribute and log assertion switch that tests use.
using System;

namespace UnityEngine.TestTools
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnityTestAttribute : Attribute
    {
    }

    public static class LogAssert
    {
        // When false, an error logged during a test fails it.
        public static bool ignoreFailingMessages { get; set; }
    }
}
