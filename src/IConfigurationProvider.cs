/*
 * Fetches a cloud configuration of type T, reports success as a bool, and exposes the cached copy;
 * each configuration carries a settable GenerationId.
 */
using System.Threading.Tasks;

public interface ICloudConfiguration
{
    string GenerationId { get; set; }
}

public interface IConfigurationProvider <T> where T : ICloudConfiguration
{
    Task<bool> Fetch();
    T Cached { get; }
}
