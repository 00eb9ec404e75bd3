/*
 * Receives Photon RPCs for a die and forwards each one to the component set through the matching
 * setter. A call is dropped when that component is unset or destroyed. Reset detaches everything
 * by clearing each component's photon view field and dropping the references, so later RPCs do
 * nothing.
 */
using Photon.Pun;
using UnityEngine;

public class PhotonDiceView : MonoBehaviour 
{
	public PhotonView view;

    private DiceIdleAnimation diceIdleAnimation;
    private DiceBufferedNetMove diceBufferedNetMove;
    private Dice dice;

    public void SetDiceIdleAnimation(DiceIdleAnimation diceIdleAnimation)
    {
        this.diceIdleAnimation = diceIdleAnimation;
    }

    public void SetDiceBufferedNetMove(DiceBufferedNetMove diceBufferedNetMove)
    {
        this.diceBufferedNetMove = diceBufferedNetMove;
    }

    public void SetDice(Dice dice)
    {
        this.dice = dice;
    }

    [PunRPC]
    void RPCDisableIdleAnimation()
	{
        // Unity's bool conversion on an Object is false for null or destroyed objects. This guard
        // therefore covers RPCs that arrive before setup or after teardown.
        if (diceIdleAnimation)
        {
            diceIdleAnimation.DisableIdleAnimation();
        }
	}
		
	[PunRPC]
	void RPCWriteToBuffer(Vector3 pos , Vector3 rot , Vector3 linearVelocity, bool waitForRigidBodyToRest)
	{
        if (diceBufferedNetMove)
        {
            diceBufferedNetMove.WriteToBuffer(pos, rot, linearVelocity, waitForRigidBodyToRest );
        }
	}

	[PunRPC]
	void OnDiceStopped(Dice.Outcome outcome , Vector3 position , Quaternion rot)
	{
        if (dice)
        {
            dice.OnDiceStopped(outcome, position, rot);
        }
	}

    [PunRPC]
    void PlayDiceBounceAudio()
    {
        if (dice)
        {
            dice.PlayDiceBounceAudio();
        }
    }

    /// <summary>
    /// Each component's view field is cleared while this object still holds a reference to it; once
    /// the reference is set to null, that component can no longer be reached from here.
    /// </summary>
    public void Reset()
    {
        if (diceIdleAnimation)
        {
            diceIdleAnimation.photonView = null;
        }
        diceIdleAnimation = null;

        if (diceBufferedNetMove)
        {
            diceBufferedNetMove.pv = null;
        }
        diceBufferedNetMove = null;

        if (dice)
        {
            dice.pv = null;
        }
        dice = null;
    }
}
