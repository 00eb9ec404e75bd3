/*
 * Builds a slash-separated hierarchy path for a GameObject, for logging.
 */
using System.Text;
using UnityEngine;

public static class DebugUtils
{
	public static string GetGameObjectPathString(GameObject gameObject)
	{
		if (gameObject == null)
		{
			return null;
		}
		StringBuilder stringBuilder = new StringBuilder(256);
		ConstructPath(stringBuilder, gameObject.transform, 0);
		return stringBuilder.ToString();
		// Recurses to the root first so names come out root to leaf; each ancestor adds a '/'
		// after its name. Example: Root, Arm, Hand gives "Root/Arm/Hand".
		void ConstructPath(StringBuilder stringBuilder, Transform transform, int depth)
		{
			Transform parent = transform.parent;
			if (parent != null)
			{
				ConstructPath(stringBuilder, parent, depth + 1);
			}
			stringBuilder.Append(transform.name);
			if (depth != 0)
			{
				stringBuilder.Append('/');
			}
		}
	}
}
