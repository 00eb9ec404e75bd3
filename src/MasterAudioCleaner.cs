/*
 * Empty MonoBehaviour with no members; only the MasterAudio namespace is imported.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class MasterAudioCleaner : MonoBehaviour
{
}
