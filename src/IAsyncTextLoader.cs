/*
 * Asynchronous text loading, with a separate asynchronous call that fetches a generation id.
 */
using System.Threading.Tasks;

public interface IAsyncTextLoader 
{
    Task<string> LoadAsync();
    
    Task<string> GetGenerationIdAsync();
}
