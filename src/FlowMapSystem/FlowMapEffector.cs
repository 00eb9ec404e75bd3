using UnityEngine;

namespace FlowMapSystem
{
	/// <summary>
	/// The base type for flow map effectors; it also runs in edit mode.
	/// </summary>
	[ExecuteInEditMode]
	public abstract class FlowMapEffector : MonoBehaviour
	{
	}
} // end of namespace
