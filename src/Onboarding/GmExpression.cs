/*
 * Three expressions for SetGmExpression; Default is 0 and the default value.
 */
namespace Onboarding
{
	public enum GmExpression
	{
		Default,
		Yaay,
		Ouch
	}
}
