/*
 * Keeps a serialized copy of UV channel 7 of the shared mesh. Start captures it once when nothing
 * is stored yet, and Awake writes a stored copy back onto the mesh, in edit mode as well as play
 * mode.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlowMapSystem
{
	[RequireComponent( typeof( MeshFilter ) )]
	[ExecuteInEditMode]
	public class FlowMapCache : MonoBehaviour
	{
		[SerializeField] List<Vector4> uv7;
		[SerializeField, HideInInspector] public bool serialized;

		void Awake()
		{
			if( serialized ) Repaint();
		}

		void Start()
		{
			if( serialized ) return;
			Serialize();
		}

		public void Serialize()
		{
			uv7 = new List<Vector4>();

			GetComponent<MeshFilter>().sharedMesh.GetUVs( 7, uv7 );

			serialized = true;
		}

		public void Repaint()
		{
			GetComponent<MeshFilter>().sharedMesh.SetUVs( 7, uv7 );
		}
	}
} // end of namespace
