/*
 * Only exposes a HandMenuView reference in the inspector and has no behavior.
 */
using Prototyping;
using UnityEngine;

public class HandMenuTest : MonoBehaviour
{
    public HandMenuView handView;
}
