using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardgameActions;
using Boardgame.Data;
using Utils;
using UnityEngine;
using Boardgame.Sequence;

namespace Boardgame.GameplayEffects
{
	/// <summary>
	/// Handles separation of creation of abilities from evaluation of abilities.
	/// 
	/// The purpose is to ensure the determinism of evaluation of the ability
	/// (through the IAbility interface). Therefore, this data class is meant to be
	/// gathered at user input events rather than from other logic.
	/// </summary>
	public struct AbilityContext
	{
		//
		// Fields (data members)
		//

		/// <summary>
		/// Really, this is the entry point of the ability.  It comes from the current piece's active ability.
		/// </summary>
		internal Damage damage;              // logic

		/// <summary>
		/// Specifies attacker (where relevant).
		/// </summary>
		internal Target attacker;            // visuals

		/// <summary>
		/// Specifies piece defending (where relevant).
		/// </summary>
		internal Target[] defenders;         // visuals

		/// <summary>
		/// Specifies which bounce positions to apply.
		/// </summary>
		internal AbilityBounce[] bounces;    // visuals

		/// <summary>
		/// Specifies targetTile for an Attack, and even for an ability without a victim (eg Fireball).
		/// </summary>
		internal IntPoint2D targetTile;

		/// <summary>
		/// Specifies where the AoE is centered.
		/// </summary>
		internal MoveSet areaOfEffect;      // visuals

		/// <summary>
		/// Used for getting explosion effectsPrefabPos.
		/// </summary>
		internal float animationHitTime;                 // visuals

		/// <summary>
		/// The commanded seed for RNG, i.e., from AbilityFactory.
		/// </summary>
		internal int randomSeed;

		/// <summary>
		/// The controllers held here are what let evaluation work from this context alone.
		/// </summary>
		internal PieceAndTurnController pieceAndTurnController;

		internal BoardModel boardModel;

		internal OverkillController overkillController;

		/// <summary>
		/// To ensure RNG of abilities.
		/// </summary>
		public IRnd Random { get; }

		//
		// Constructors
		//

		/// <summary>
		/// Factory method, which should only be called by AbilityFactory.
		/// </summary>
		internal AbilityContext(
			Damage damage,
			Target source,
			Target[] targets,
			AbilityBounce[] bounces,
			IntPoint2D targetTile,
			MoveSet areaOfEffect,
			float animationHitTime,
			int randomSeed,
			PieceAndTurnController pieceAndTurnController,
			BoardModel boardModel,
			OverkillController overkillController)
		{
			this.damage = damage;
			this.attacker = source;
			this.defenders = targets;
			this.bounces = bounces;
			this.targetTile = targetTile;
			this.areaOfEffect = areaOfEffect;
			this.animationHitTime = animationHitTime;
			this.randomSeed = randomSeed;
			this.pieceAndTurnController = pieceAndTurnController;
			this.boardModel = boardModel;
			this.overkillController = overkillController;

			// A fresh generator from the seed, so equal seeds give equal random sequences on every
			// client.
			Random = Rnd.Factory(randomSeed);
		}

		/// <summary>
		/// n bounces split the path into n + 1 segments, e.g. 2 bounces give 3 segments.
		/// </summary>
		public int NumBounceSegments => bounces.Length + 1;

		/// <summary>
		/// Segment i runs from bounce i-1's exit (or globalStart) to bounce i's entry (or
		/// globalEnd), with i in [0, bounces.Length].
		/// </summary>
		public (Vector3 startPos, Vector3 endPos) GetBounceSegment(Vector3 globalStart, Vector3 globalEnd, int i)
		{
			var startPos = i == 0
				? globalStart
				: boardModel.GetLocalPosForTile(bounces[i - 1].BounceExit());
			// Intermediate points use the board's local tile positions, while the ends are used as
			// given.
			var endPos = i == bounces.Length
				? globalEnd
				: boardModel.GetLocalPosForTile(bounces[i].BounceEnter());
			return (startPos, endPos);
		}

		public (IntPoint2D startPos, IntPoint2D endPos) GetBounceSegmentTiles(IntPoint2D globalStart, IntPoint2D globalEnd, int i)
		{
			var startPos = i == 0
				? globalStart
				: bounces[i - 1].BounceExit();
			var endPos = i == bounces.Length
				? globalEnd
				: bounces[i].BounceEnter();
			return (startPos, endPos);
		}
	}

	/// <summary>
	/// Base class to replace sequence builders in the ability controller gameobjects, instead of using the AbilityStateMachineBehaviours
	/// </summary>
	[RequireComponent(typeof(Ability))]
	public abstract class AbilitySequenceBuilder : MonoBehaviour
	{
		/// <summary>
		/// May return null when the ability has nothing to do; see AbsorbMySoul and Banish.
		/// </summary>
		internal abstract ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext);
		protected Ability AbilityObject { get; private set; }

		void Awake()
		{
			AbilityObject = GetComponent<Ability>();
			InternalAwake();
		}

		protected virtual void InternalAwake() { }
	}
}
