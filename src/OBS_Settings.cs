/*
 * Empty MonoBehaviour with no fields or methods, so all it can do is be attached to a GameObject.
 */
using UnityEngine;

public class OBS_Settings : MonoBehaviour
{
}
