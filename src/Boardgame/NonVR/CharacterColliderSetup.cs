/*
 * Adds a capsule collider sized for a standing character when the object wakes, then destroys the
 * object's box collider.
 */
using Boardgame.BoardPiece;
using UnityEngine;

namespace Boardgame.NonVR
{
	public class CharacterColliderSetup : MonoBehaviour, IBoardPieceComponent
	{
		public void OnAssembled(BoardPieceContext context)
		{
			
		}

		void Awake()
		{
			var capsuleCollider = gameObject.AddComponent<CapsuleCollider>();
			capsuleCollider.height = 2.3f;
			capsuleCollider.radius = .45f;
			capsuleCollider.center = new Vector3(0, .8f, 0);
			
			Destroy(gameObject.GetComponent<BoxCollider>());
		}
	}
}
