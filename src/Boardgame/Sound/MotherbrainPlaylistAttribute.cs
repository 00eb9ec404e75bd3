/*
 * Empty Unity PropertyAttribute, used only as a marker on serialized fields.
 */
using UnityEngine;

namespace Boardgame.Sound
{
    public class MotherbrainPlaylistAttribute : PropertyAttribute
    {
    }
}
