/// <summary>
/// Reads and replaces one persisted string.
/// </summary>
public interface ILocalPersistentCache
{
    string Get();
    void Update(string data);
}
