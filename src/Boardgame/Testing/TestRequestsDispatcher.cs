/*
 * Declares the callback type that receives Results from a test request.
 */
namespace Boardgame.Testing
{
	public delegate void RequestCallback(Results results);
}
