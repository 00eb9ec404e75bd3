/*
 * Test double that returns an already-completed task with the default environment and no upgrade
 * flags, so the handler's continuation runs inside the request call.
 */
using System.Threading.Tasks;

namespace EvbeDex.PlayFab
{
  public class MockPlayFabTitleIdComponent : IPlayFabTitleIdComponent
  {
    public Task<IPlayFabTitleIdComponent.Result> GetPlayFabEnvironment(string defaultPlayFabEnvironment, string gameName, string version)
    {
      var promise = new TaskCompletionSource<IPlayFabTitleIdComponent.Result>();
      promise.SetResult(new IPlayFabTitleIdComponent.Result(defaultPlayFabEnvironment, false, false));
      return promise.Task;
    }
  }
}
