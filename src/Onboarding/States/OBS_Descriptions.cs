/*
 * Classes that supply only a Describe text, plus OBS_State, which carries a name and a platform as
 * public fields.
 */
namespace Onboarding.States
{
	public class OBS_HealPlayer : OBS_BaseClass
	{
		public override string Describe()
		{
			return "Will automatically apply a potion of healing to the player!";
		}
	}

	public class OBS_ResumeAfterDeath : OBS_BaseClass
	{
		public override string Describe()
		{
			return "If we are in the PieceDied state, use this to resume regular tutorial from where we left off";
		}
	}

	public class OBS_State : OBS_BaseClass
	{
		public string name;
		public Platform platform;
	}
}
