/*
 * Reports setup as complete and successful at once, with no asynchronous work.
 */
using UnityEngine;

namespace Boardgame.Bootstrap
{
  public class QuestEnvironmentSetup : PlatformEnvironmentSetup
  {
    public override void Initialize()
    {
      Result = new SetupResult {
        success = true,
        completed = true
      };
    }
  }
}
