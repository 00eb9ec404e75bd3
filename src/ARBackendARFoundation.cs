using System.Runtime.CompilerServices;
using Fidelity.Localization;
using QUAMETIX;
using UnityEngine;

/// <summary>
/// This type has no members, and ARAbstractionManager never instantiates it.
/// </summary>
public class ARBackendARFoundation : MonoBehaviour{}
