/*
 * Declares an empty internal class with no members or behaviour.
 */
using UnityEngine;

namespace BuildTools
{
    internal class MyCustomBuildProcessor
    {
    }
}
