/*
 * Builds the piece configuration used by brain tests through a fluent interface, where each setter
 * changes one field of a PieceConfigData and returns the builder for chaining. A builder can start
 * from another configurer's built data, from an existing PieceConfigData, or from a piece ID with
 * a fixed set of defaults. The Add methods append to array fields without duplicates by allocating
 * a copy one element longer, while the Set methods replace values or arrays outright. Build pairs
 * the current data with the optional team in a TestCase.PieceConfigConfig.
 */
using System;
using System.Linq;
using Boardgame.BoardEntities;
using UnityEngine;

namespace Boardgame.Testing.Impl
{
	public class PieceConfigDTOBuilder : BrainTest.PieceConfigDTOConfigurer
	{
		/// <summary>
		/// The wrapped data object; setters change it in place, so data passed to a constructor is
		/// changed by this builder's later calls.
		/// </summary>
		private PieceConfigData dto;
		/// <summary>
		/// The team is kept beside the data rather than in it and is passed only at Build; it stays
		/// null unless SetTeam is called.
		/// </summary>
		private Team? _team;

		public PieceConfigDTOBuilder(BrainTest.PieceConfigDTOConfigurer other)
		{
			// Starts from whatever data the other configurer's Build returns; the other builder's
			// team is not taken over.
			var build = other.Build();
			this.dto = build.pieceConfigDTO;
		}

		public PieceConfigDTOBuilder(PieceConfigData dto)
		{
			this.dto = dto;
		}

		//Initialize a default piece configuration.
		public PieceConfigDTOBuilder(DataKeys.BoardPieceId boardPieceId)
		{
			// A new ScriptableObject with default stats: 1 damage, 20 vision, 2 action points, 2
			// move range, 10 health, a 1x1 tile and fog of war on. Arrays and sound collections
			// start empty, so the Add methods and Contains calls have non-null arrays to work on.
			this.dto = ScriptableObject.CreateInstance<PieceConfigData>();
			this.dto.ID = boardPieceId;
			this.dto.AttackDamage = 1;
			this.dto.VisionRange = 20;
			this.dto.PieceType = Array.Empty<DataKeys.PieceType>();
			this.dto.Behaviours = Array.Empty<DataKeys.Behaviour>();
			this.dto.Abilities = Array.Empty<DataKeys.AbilityKey>();
			this.dto.UseWhenCreated = Array.Empty<DataKeys.AbilityKey>();
			this.dto.UseWhenKilled = Array.Empty<DataKeys.AbilityKey>();
			this.dto.ActionPoint = 2;
			this.dto.MoveRange = 2;
			this.dto.StartHealth = 10;
			this.dto.BerserkBelowHealth = 0;
			this.dto.OverkillTreshold = -5;
			this.dto.ApplyEffectOnHit = DataKeys.EffectStateType.Undefined;
			this.dto.tileSize = new Vector2Int(1, 1);
			this.dto.fogOfWarEnabled = true;

			this.dto.soundTriggers = new PieceConfigData.SoundTriggers{
				onDeath = new SoundTriggerCollection(), 
				onHurt = new SoundTriggerCollection(),
				onMeleeAttack =  new SoundTriggerCollection(),
				onKilledEnemy = new SoundTriggerCollection(),
				onHiddenEnemyMoves = new SoundTriggerCollection(),
				onStartTurn = new SoundTriggerCollection(),
				onVisibleEnemyMoves = new SoundTriggerCollection(),
				onInteractedWith = new SoundTriggerCollection(),
				customAbilitySounds = Array.Empty<PieceConfigData.AbilitySoundMapping>()
			};
		}

		public BrainTest.PieceConfigDTOConfigurer AddPieceType(DataKeys.PieceType pieceType)
		{
			
			// Adding a type that is already present leaves the array unchanged. Example:
			// [Creature] plus Player gives [Creature, Player]; adding Creature again keeps
			// [Creature, Player].
			if (!this.dto.PieceType.Contains(pieceType))
			{
				var extended = new DataKeys.PieceType[this.dto.PieceType.Length + 1];
				for (int i = 0; i < this.dto.PieceType.Length; i++)
				{
					extended[i] = this.dto.PieceType[i];
				}

				extended[extended.Length - 1] = pieceType;
				this.dto.PieceType = extended;
			}

			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer SetTeam(Team? team)
		{
			_team = team;
			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer SetupEnemy()
		{
			AddPieceType(DataKeys.PieceType.Creature);
			
			// -1 is replaced with 2; the ID constructor sets 1, so this applies only when the data
			// came from elsewhere or SetAttackDamage(-1) was called.
			if (dto.AttackDamage == -1)
			{
				dto.AttackDamage = 2;
			}
			

			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer SetupPlayer()
		{
			// Appends whichever of Player, UpdateFogOfWar and Creature are missing, in that order;
			// AddPieceType also checks for duplicates itself.
			if(!this.dto.PieceType.Contains(DataKeys.PieceType.Player))
				AddPieceType(DataKeys.PieceType.Player);
			
			if(!this.dto.PieceType.Contains(DataKeys.PieceType.UpdateFogOfWar))
				AddPieceType(DataKeys.PieceType.UpdateFogOfWar);
			
			if(!this.dto.PieceType.Contains(DataKeys.PieceType.Creature))
				AddPieceType(DataKeys.PieceType.Creature);
			
			if (dto.AttackDamage == -1)
			{
				dto.AttackDamage = 2;
			}

			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer SetStartHealth(int startHealt)
		{
			this.dto.StartHealth = startHealt;
			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer SetPowerIndex(int powerIndex)
		{
			this.dto.PowerIndex = powerIndex;
			return this;
		}
		
		public BrainTest.PieceConfigDTOConfigurer SetAcidTrailChance(float chance)
		{
			this.dto.AcidSlimeTrailChance = chance;
			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer SetWaterTrailChance(float chance)
		{
			this.dto.WaterTrailChance = chance;
			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer SetChanceOfDeathPanic(float chance)
		{
			this.dto.ChanceOfDeathPanic = chance;
			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer SetChanceOfFirePanic(float chance)
		{
			this.dto.ChanceOfFirePanic = chance;
			return this;
		}

		/// <summary>
		/// Replaces the whole array, so abilities added before are lost; later AddAbility calls
		/// need this array to be non-null.
		/// </summary>
		public BrainTest.PieceConfigDTOConfigurer SetAbilities(DataKeys.AbilityKey[] abilities)
		{
			this.dto.Abilities = abilities;
			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer AddAbility(DataKeys.AbilityKey ability)
		{
			this.dto.Abilities = Expand(this.dto.Abilities, ability);
			return this;
		}

		/// <summary>
		/// Called with no arguments, params gives an empty array, which clears all behaviours.
		/// </summary>
		public BrainTest.PieceConfigDTOConfigurer SetBehaviours(params DataKeys.Behaviour[] behaviours)
		{
			this.dto.Behaviours = behaviours;
			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer AddBehaviour(DataKeys.Behaviour behaviour)
		{
			// Uses the same append-without-duplicates rule as AddPieceType.
			if (this.dto.Behaviours.Contains(behaviour))
			{
				return this;
			}
			
			var extended = new DataKeys.Behaviour[this.dto.Behaviours.Length + 1];
			for (int i = 0; i < this.dto.Behaviours.Length; i++)
			{
				extended[i] = this.dto.Behaviours[i];
			}
			extended[extended.Length - 1] = behaviour;
			this.dto.Behaviours = extended;
			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer AddUseWhenCreated(DataKeys.AbilityKey abilityKey)
		{
			this.dto.UseWhenCreated = Expand(this.dto.UseWhenCreated, abilityKey);
			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer AddUseAbilityWhenKilled(DataKeys.AbilityKey abilityKey)
		{
			this.dto.UseWhenKilled = Expand(this.dto.UseWhenKilled, abilityKey);
			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer SetVisionRange(int visionRange)
		{
			this.dto.VisionRange = visionRange;
			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer SetMoveRange(int moveRange)
		{
			this.dto.MoveRange = moveRange;
			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer SetCanOpenDoors(bool canOpenDoors)
		{
			this.dto.CanOpenDoor = canOpenDoors;
			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer SetAttackDamage(int dmg)
		{
			this.dto.AttackDamage = dmg;
			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer SetFogOfWarEnabled(bool enabled)
		{
			this.dto.fogOfWarEnabled = enabled;
			return this;
		}

		public BrainTest.PieceConfigDTOConfigurer SetTileSize(int x, int z)
		{
			this.dto.tileSize = new Vector2Int(x, z);
			return this;
		}

		/// <summary>
		/// Can be called more than once; each call wraps the current data and team.
		/// </summary>
		public TestCase.PieceConfigConfig Build()
		{
			return new TestCase.PieceConfigConfig(this.dto, this._team);
		}

		/// <summary>
		/// Returns the same array when add is already present; otherwise it returns a new array
		/// with add at the end, and the input array is not changed.
		/// </summary>
		private DataKeys.AbilityKey[] Expand(DataKeys.AbilityKey[] currentList, DataKeys.AbilityKey add)
		{
			if (currentList.Contains(add))
			{
				return currentList;
			}
			
			var extended = new DataKeys.AbilityKey[currentList.Length + 1];
			for (int i = 0; i < currentList.Length; i++)
			{
				extended[i] = currentList[i];
			}
			extended[extended.Length - 1] = add;
			return extended;
		}
	}
}
