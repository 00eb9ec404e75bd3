/*
 * Helpers for cloud script results: one checks that a result carries a function result, and the
 * other strips the extra quoting around it.
 */
using PlayFab.ClientModels;

namespace EvbeDex.PlayFab
{
  public class PlayFabUtil
  {
    public static bool ResponseIsMissing(ExecuteCloudScriptResult result)
    {
      return result == null || result.Error != null || result.FunctionResult == null;
    }

    //PlayFab messes with the quotation marks, so remove them
    //Have to remove double quotation marks in strings, but NOT if they are around an array
    public static string ExtractJsonResponse(ExecuteCloudScriptResult result)
    {
      // Expects a non-null FunctionResult. For example, {\"a\":\"[1,2]\"} becomes {"a":"[1,2]"}
      // and then {"a":[1,2]}.
      return result.FunctionResult.ToString().Replace(@"\""", "\"").Replace("\"[", "[").Replace("]\"", "]");
    }
  }
}
