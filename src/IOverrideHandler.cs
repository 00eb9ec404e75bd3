/// <summary>
/// Applies overrides from a Newtonsoft.Json JToken tree.
/// </summary>
public interface IOverrideHandler
{
    void Apply(Newtonsoft.Json.Linq.JToken root);
}
