/*
 * Holds a serialized, Inspector-editable texture feathering width for plane meshes, defaulting to
 * 0.2 world units.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace UnityEngine.XR.ARFoundation.Samples
{
    public class ARFeatheredPlaneMeshVisualizer : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("The width of the texture feathering (in world units).")]
        float m_FeatheringWidth = 0.2f;
    }
}
