/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Boardgame
{
	public class ErrorTag : MonoBehaviour
	{
	}
}
