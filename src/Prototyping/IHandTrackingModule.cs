/*
 * Adds Tick and IDisposable to the HandTracking queries.
 */
namespace Prototyping 
{ 
    public interface IHandTrackingModule: HandTracking, System.IDisposable
    {
        void Tick ();
    }
}
