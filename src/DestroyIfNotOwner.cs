/*
 * On Awake, when the PhotonView is not owned locally, destroys the listed targets, or the whole
 * GameObject if none are listed.
 */
using Photon.Pun;
using UnityEngine;

public class DestroyIfNotOwner : MonoBehaviour
{
	public PhotonView photonView;

	public Component[] targets;

	private void Awake()
	{
		if (!photonView.IsMine)
		{
			if (targets == null || targets.Length == 0)
			{
				Object.Destroy(base.gameObject);
				return;
			}
			for (int i = 0; i < targets.Length; i++)
			{
				DestroyTarget(targets[i]);
			}
		}
	}

	private void DestroyTarget(Component comp)
	{
		// A Transform cannot be destroyed as a component, so its whole GameObject is destroyed
		// instead.
		if (comp is Transform)
		{
			Object.Destroy(comp.gameObject);
		}
		else
		{
			Object.Destroy(comp);
		}
	}
}
