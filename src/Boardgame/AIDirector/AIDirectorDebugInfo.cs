/*
 * Collects debug text: Print appends each line to the inspector field debugData and echoes it to
 * the console when debugLog is on, while ShowText only logs.
 */
using UnityEngine;

namespace Boardgame.AIDirector
{
	public class AIDirectorDebugInfo : MonoBehaviour
	{
		public bool debugLog = true;

		[TextArea( 10, 25 )] [SerializeField] string debugData;

		public void ShowText( string text, Vector3 worldPosition, Color color, float durationSeconds )
		{
			Debug.Log( text );
		}

		void Print( string text )
		{
			debugData += text + "\n";
			if( debugLog ) Debug.Log( text );
		}

		public bool RG_log = true;
	}
}
