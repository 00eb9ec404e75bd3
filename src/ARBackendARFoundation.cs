using System.Runtime.CompilerServices;
using Fidelity.Localization;
using QUAMETIX;
using UnityEngine;
using GameEvents = RG.Core.GameEvents;

/// <summary>
/// This type has no members, and ARAbstractionManager never instantiates it.
/// </summary>
public class ARBackendARFoundation : MonoBehaviour{}
