namespace FlowMapSystem
{
	/// <summary>
	/// A flow map effector marker with no behaviour of its own.
	/// </summary>
	public class FlowPressure : FlowMapEffector
	{
	}
} // end of namespace
