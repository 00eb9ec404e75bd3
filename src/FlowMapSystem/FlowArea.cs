namespace FlowMapSystem
{
	/// <summary>
	/// A flow map effector marker with no behaviour of its own.
	/// </summary>
	public class FlowArea : FlowMapEffector
	{
	}
} // end of namespace
