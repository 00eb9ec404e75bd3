/*
 * Dice register as camera targets while assembled and unregister when disassembled.
 */
using static AssembleDice;

namespace Boardgame.NonVR.CameraControl
{
	public class CameraTargetDice : CameraTargetBase, IAssembleDiceComponent
	{
		public override CameraTargetType targetType => CameraTargetType.Dice;

		public void OnAssemble(DiceContext diceContext)
		{
			Register();
		}

		public void OnDisassemble()
		{
			Unregister();
		}
	}
}
