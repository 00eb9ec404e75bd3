/*
 * Base for per-platform startup components: subclasses start setup in Initialize and report
 * progress through Result. The logging helpers prefix messages with the concrete type name, for
 * example "[QuestEnvironmentSetup] - msg".
 */
using UnityEngine;

namespace Boardgame
{
  public abstract class PlatformEnvironmentSetup : MonoBehaviour
  {
    public abstract void Initialize();

    public SetupResult Result { get; protected set; }
    
    protected void Log(string msg)
    {
      Prototyping.RG.Log($"[{GetType().Name}] - {msg}");
    }

    protected void LogError(string msg)
    {
      Prototyping.RG.LogError($"[{GetType().Name}] - {msg}");
    }

    public sealed class SetupResult
    {
      public string messageStringID;
      public bool completed;
      public bool success;
      /// <summary>
      /// Simply the negation of success, so a result that has not completed yet also reads as
      /// failed.
      /// </summary>
      public bool failed => !success;

      public SetupResult()
      {
        messageStringID = string.Empty;
        completed = false;
        success = false;
      }
    }
  }
}
