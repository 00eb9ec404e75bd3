/*
 * Empty marker; its SelectionBase attribute makes clicks on its children in the scene view select
 * this object.
 */
using UnityEngine;

[SelectionBase]
public class SelectableBase : MonoBehaviour
{ }
