/*
 * Exception for failed test assertions: each constructor wraps its message in a magenta color
 * markup tag with a unit-test prefix, and the second also appends the expected and actual values.
 */
using System;

namespace Boardgame.Testing.Impl
{
    public class BrainTestException : Exception
    {
        public BrainTestException(string message) 
            : base("<color=magenta> --UNITTEST: " + message + "</color>") { }

        public BrainTestException(string message, string expected, string actual) 
            : base("<color=magenta> --UNITTEST: " + message + ". Expected: " + expected + ", but was: " + actual + "</color>") { }
    }
}
