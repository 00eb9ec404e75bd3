/*
 * Warlock cosmetic choices: Default is 0, and None is explicitly 999.
 */
namespace DataKeys
{
	public enum WarlockCosmetic
	{
		Default,
        None = 999
	}
}
