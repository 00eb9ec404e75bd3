/*
 * Holds a piece's hand of ability cards and its gold, and raises a needSync flag when it changes
 * so a caller can notice and clear it with ClearNeedSync. Cards are Item structs kept in a list,
 * so each method copies an entry out, edits it and writes it back. Replenishable cards are not
 * removed when used: TryConsumeAbility marks them replenishing with a cooldown from the ability
 * prefab, and RestoreReplenishables counts that cooldown down on later calls until the flag
 * clears. Status effects from an EffectSink can swap cards for other abilities or disable them.
 * The whole state round-trips through SerializeTo and Deserialize in a fixed field order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Boardgame.BoardEntities.Abilities;
using DataKeys;


namespace Boardgame.BoardEntities
{
	public class Inventory : IGameStateSerializable
	{
		/// <summary>
		/// One card in the hand. Equality compares only the ability key and flags, so
		/// Inventory.Equals ignores originalOwner and replenishCooldown.
		/// </summary>
		public struct Item
		{
			public AbilityKey abilityKey;
			public ItemFlag flags;
			public int originalOwner;
			/// <summary>
			/// Number of RestoreReplenishable steps that only count down before the card comes
			/// back; loaded from the prefab when the card is exhausted.
			/// </summary>
			public int replenishCooldown;

			public bool IsReplenishable => flags.HasFlag(ItemFlag.IsReplenishable);
			/// <summary>
			/// A card only counts as replenishing when it is also replenishable, so an
			/// IsReplenishing bit on a normal card has no effect.
			/// </summary>
			public bool IsReplenishing => IsReplenishable && flags.HasFlag(ItemFlag.IsReplenishing);
			/// <summary>
			/// A card is disabled if any of the three disabling bits is set. Each bit is set and
			/// cleared by a different method, so clearing one leaves the others in force.
			/// </summary>
			public bool IsDisabled => flags.HasFlag(ItemFlag.DisabledByStatusEffect) || flags.HasFlag(ItemFlag.DisabledByCooldown) || flags.HasFlag(ItemFlag.UnplayableCard);
			public bool IsUsableWhileDowned => flags.HasFlag(ItemFlag.UsableWhileDowned);

			public bool Equals(Item other)
			{
				return other.abilityKey == abilityKey
				       && other.flags == flags;
			}

			public override string ToString()
			{
				return abilityKey.ToString();
			}
		}

		/// <summary>
		/// These bits combine in Item.flags and are written to the stream as their int value, so
		/// bit positions must stay fixed for saved state to read back the same.
		/// </summary>
		[Flags]
		public enum ItemFlag
		{
			IsReplenishable = 1<<0,
			IsReplenishing = 1<<1,
			DisabledByStatusEffect = 1<<2,
			DisabledByCooldown = 1<<3,
			UnplayableCard = 1<<4,
			UsableWhileDowned = 1<<5
		}

		/// <summary>
		/// Hand limit for non-replenishable cards. Each counted replenishable card raises
		/// MaxNumberOfCards by one; with 2 counted, the cap is 11.
		/// </summary>
		private const int MaxCardCountExcludesReplenishable = 9;

		public List<Item> Items { get; } = new List<Item>();
		/// <summary>
		/// Only ClearNeedSync resets this; callers poll it to learn that the inventory changed.
		/// </summary>
		public bool needSync { get; private set; }

		private int goldAmount;
		/// <summary>
		/// Raises the card cap. TryAddAbilityToInventory increments it for each replenishable add
		/// attempt, and it is saved with the inventory.
		/// </summary>
		private int numberOfReplenishableCards;
		/// <summary>
		/// One buffer shared by every inventory's ToString, which clears it before use.
		/// </summary>
		private static readonly StringBuilder stringBuilder = new StringBuilder(100);

		public bool IsFull => Items.Count >= MaxNumberOfCards;
		public int GoldAmount => goldAmount;
		public int MaxNumberOfCards => MaxCardCountExcludesReplenishable + numberOfReplenishableCards;
		public int FreeCardsSlots => MaxNumberOfCards - Items.Count;

		public void ClearNeedSync() => needSync = false;
		/// <summary>
		/// The amount may be negative to spend gold; the sum is not clamped.
		/// </summary>
		public void AddGold(int addAmount)
		{
			goldAmount += addAmount;
			needSync = true;
		}

		/// <summary>
		/// Spends the first card with this key that can be spent. A replenishable copy that is
		/// replenishing or disabled is skipped so a later copy can be used. A non-replenishable
		/// match is removed from the hand. Returns false when no copy qualifies.
		/// </summary>
		public bool TryConsumeAbility(AbilityKey ability)
		{
			for (int suitIndex = 0; suitIndex < Items.Count; suitIndex++)
			{
				if (Items[suitIndex].abilityKey != ability)
					continue;
				if (Items[suitIndex].IsReplenishable)
				{
					if (Items[suitIndex].IsReplenishing || Items[suitIndex].IsDisabled)
						continue;
					// Replenishable cards stay in the hand and are only exhausted, so the slot
					// count does not change.
					ExhaustReplenishableItem(suitIndex);
					return true;
				}

				Items.RemoveAt(suitIndex);
				needSync = true;
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Tries to add a given ability to the inventory.
		/// Returns false if ability can't be added (for example, when all item slots are full)
		/// </summary>
		/// <param name="ability">Ability to be added into the item list</param>
		/// <param name="isReplenishable">Determines if the ability is a replenishable ability</param>
		/// <param name="originalOwner">In case this ability was looted, who own it before you.</param>
		public bool TryAddAbilityToInventory(EffectSink effectSink, AbilityKey ability, bool isReplenishable, int originalOwner = -1)
		{
			// If the prefab names replaceAbilityWhenObtained and that ability is in the hand, the
			// new card overwrites it in place instead of taking a new slot, so this path succeeds
			// even when the hand is full.
			if (AbilityFactory.TryGetAbility(ability, out Ability abilityPrefab))
			{
				if (abilityPrefab.replaceAbilityWhenObtained.HasValue)
				{
					AbilityKey replaceAbility = abilityPrefab.replaceAbilityWhenObtained.Value;
					for (int suitIndex = 0; suitIndex < Items.Count; suitIndex++)
					{
						var item = Items[suitIndex];
						if (item.abilityKey == replaceAbility)
						{
							item.abilityKey = ability;
							// Flags are rebuilt from scratch, so the replaced card's replenishing
							// and disabled state is dropped. Disabling by status effect is then
							// recomputed below when a sink is given.
							item.flags = isReplenishable ? ItemFlag.IsReplenishable : 0;
							item.flags |= abilityPrefab.cardIsUnplayable ? ItemFlag.UnplayableCard : 0;
							item.flags |= abilityPrefab.usableWhenDowned ? ItemFlag.UsableWhileDowned : 0;
							Items[suitIndex] = item;
							if (effectSink != null)
							{
								UpdateAbilityDisabledOnStatusEffect(effectSink);
							}
							needSync = true;
							return true;
						}
					}
				}	
			}
			// This is counted before the fullness check so a new replenishable card's own slot is
			// part of the cap. With 9 normal cards and no replenishables, adding one makes the cap
			// 10, and it fits.
			if (isReplenishable)
				numberOfReplenishableCards++;

			if (IsFull)
				return false;

			needSync = true;
			ItemFlag flags = isReplenishable ? ItemFlag.IsReplenishable : 0;
			flags |= abilityPrefab.cardIsUnplayable ? ItemFlag.UnplayableCard : 0;
			flags |= abilityPrefab.usableWhenDowned ? ItemFlag.UsableWhileDowned : 0;
			Items.Add(new Item
			{
				abilityKey = ability,
				flags = flags,
				originalOwner = originalOwner
			});
			return true;
		}

		public void RemoveFromInventory(AbilityKey ability)
		{
			for (int suitIndex = 0; suitIndex < Items.Count; suitIndex++)
			{
				if (Items[suitIndex].abilityKey != ability)
					continue;
				Items.RemoveAt(suitIndex);
				needSync = true;
				return;
			}
		}

		public void ClearInventory()
		{
			Items.Clear();
			needSync = true;
		}

		/// <summary>
		/// Checks the first card with this key. With includeIsDisabled false, a disabled first
		/// match gives false at once. With includeIsReplenishing false, a replenishing copy is
		/// skipped and the search goes on to later copies.
		/// </summary>
		public bool HasAbility(AbilityKey ability, bool includeIsReplenishing = true, bool includeIsDisabled = true)
		{
			for (int suitIndex = 0; suitIndex < Items.Count; suitIndex++)
			{
				if (Items[suitIndex].abilityKey != ability)
					continue;
				if (!includeIsDisabled && Items[suitIndex].IsDisabled)
					return false;
				if (includeIsReplenishing)
					return true;
				if (Items[suitIndex].IsReplenishable)
				{
					if (Items[suitIndex].IsReplenishing)
						continue;
					return true;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Marks a replenishable card as used and loads its cooldown from the prefab. Out-of-range
		/// indexes and non-replenishable cards are ignored. If the prefab lookup fails, the old
		/// cooldown value is kept.
		/// </summary>
		private void ExhaustReplenishableItem(int index)
		{
			if ((index < 0) || (index >= Items.Count))
				return;
			if (!Items[index].IsReplenishable)
				return;
			
			var item = Items[index];
			item.flags |= ItemFlag.IsReplenishing;
			if (AbilityFactory.TryGetAbility(item.abilityKey, out Ability ability))
			{
				item.replenishCooldown = ability.replenishCooldownAfterEffectsEnd;
			}
			Items[index] = item;
			needSync = true;
		}

		/// <summary>
		/// Clears the cooldown-disable bit that ChangeAbilitiesOnStatusEffect puts on swapped
		/// cards, making them usable again. needSync is raised only when at least one card changed.
		/// </summary>
		public bool RemoveDisableCooldownFlags()
		{
			bool removed = false;
			for (int suitIndex = 0, listSize = Items.Count; suitIndex < listSize; ++suitIndex)
			{
				var item = Items[suitIndex];
				if (!item.flags.HasFlag(ItemFlag.DisabledByCooldown))
					continue;
				item.flags &= ~ItemFlag.DisabledByCooldown;
				Items[suitIndex] = item;
				removed = true;
			}

			needSync |= removed;
			return removed;
		}

		/// <summary>
		/// Changes abilities in the inventory based on active status effects.
		/// </summary>
		/// <returns> True if inventory has changed. </returns>
		public bool ChangeAbilitiesOnStatusEffect(EffectSink effectSink)
		{
			bool Changed = false;
			// Entries are only replaced here, never added or removed, so the count taken at the
			// start stays valid.
			for (int suitIndex = 0, listSize = Items.Count; suitIndex < listSize; ++suitIndex)
			{
				var item = Items[suitIndex];
				// A key with no prefab throws instead of being skipped, and so does a swap target
				// with no prefab.
				if (AbilityFactory.TryGetAbility(item.abilityKey, out Ability ability))
				{
					if (!ability.effectsChangesAbility)
						continue;
					bool hasStatus = false;
					foreach (EffectStateType effect in effectSink.GetActiveStatusEffects())
					{
						if (effect != ability.effectTriggeringChange) continue;
						hasStatus = true;
						break;
					}
					// Swaps only when the presence of the triggering effect matches the prefab's
					// direction. With abilityChangeWhenEffectIsActive true, the card swaps while
					// the effect is active; with false, it swaps once the effect is absent.
					if (hasStatus != ability.abilityChangeWhenEffectIsActive) continue;
					if (AbilityFactory.TryGetAbility(ability.effectChangesAbilityTo, out Ability changedAbility))
					{
						Changed = true;
						// Unless the prefab allows immediate use, the new card stays disabled
						// until RemoveDisableCooldownFlags runs. Only the replenishable bit
						// carries over from the old card. Replenishing state and other flags are
						// dropped, and originalOwner and replenishCooldown are left at zero.
						ItemFlag flags = ability.effectsChangesAbilityIsAvailableImmediately ? 0 : ItemFlag.DisabledByCooldown; 
						flags |= changedAbility.cardIsUnplayable ? ItemFlag.UnplayableCard : 0; 
						flags |= (item.flags & ItemFlag.IsReplenishable) | flags;
						Items[suitIndex] = new Item
						{
							abilityKey = changedAbility.abilityKey,
							flags = flags
						};
					}
					else
						throw new Exception("Failed to get ability prefab from ability key while attempting to change ability in hand!");
				}
				else
					throw new Exception("Failed to get ability prefab from ability key while attempting to change ability in hand!");
			}
			needSync |= Changed;
			return Changed;
		}
		
		/// <summary>
		/// Disables and Enables abilities in the inventory based on active status effects.
		/// </summary>
		/// <returns> True if inventory has changed. </returns>
		public bool UpdateAbilityDisabledOnStatusEffect(EffectSink effectSink)
		{
			// Makes each card's DisabledByStatusEffect bit match whether any effect in its
			// prefab's effectsPreventingUse is active on the sink. The bit is flipped only on a
			// mismatch, so a repeat call with unchanged effects reports no change.
			bool Changed = false;
			for (int suitIndex = 0; suitIndex < Items.Count; suitIndex++)
			{
				var item = Items[suitIndex];
				if (AbilityFactory.TryGetAbility(item.abilityKey, out Ability ability))
				{
					bool itemIsDisabled = item.flags.HasFlag(ItemFlag.DisabledByStatusEffect);
					bool effectIsPresent = false;
					foreach (EffectStateType effect in ability.effectsPreventingUse)
					{
						if (!effectSink.HasEffectState(effect)) continue;
						effectIsPresent = true;
						break;
					}
					if (itemIsDisabled != effectIsPresent)
					{
						Changed = true;
						if (item.flags.HasFlag(ItemFlag.DisabledByStatusEffect))
						{
							item.flags &= ~ItemFlag.DisabledByStatusEffect;
						}
						else
						{
							item.flags |= ItemFlag.DisabledByStatusEffect;
						}
						Items[suitIndex] = item;
					}
				}
				else
					throw new Exception("Failed to get ability prefab from ability key while attempting to change ability in hand!");
				
			}
			needSync |= Changed;
			return Changed;
		}

		/// <summary>
		/// Moves every card's replenish state one step. Returns true if any card became usable
		/// again.
		/// </summary>
		public bool RestoreReplenishables(Piece piece)
		{
			bool didRestore = false;
			for (int suitIndex = 0; suitIndex < Items.Count; suitIndex++)
			{
				var item = Items[suitIndex];
				didRestore |= RestoreReplenishable(piece, ref item);
				Items[suitIndex] = item;
			}

			return didRestore;
		}

		public bool RestoreReplenishable(Piece piece, AbilityKey abilityKey)
		{
			for (int suitIndex = 0; suitIndex < Items.Count; suitIndex++)
			{
				var item = Items[suitIndex];
				if (item.abilityKey != abilityKey)
					continue;
				bool didRestore = RestoreReplenishable(piece, ref item);
				Items[suitIndex] = item;
				return didRestore;
			}
			return false;
		}

		/// <summary>
		/// One recovery step for a replenishing card. It is blocked while any of the prefab's
		/// preventing effects is on the piece; otherwise the cooldown counts down first. A cooldown
		/// of 2 takes three calls: 2→1, 1→0, then the flag clears. Countdown steps alone do not
		/// raise needSync.
		/// </summary>
		private bool RestoreReplenishable(Piece piece, ref Item item)
		{
			if (!item.IsReplenishing) return false;
			bool effectsPreventsReplenish = false;
			var prefab = AbilityFactory.GetAbility(item.abilityKey);
			for (int index = 0, size = prefab.effectsPreventingReplenished.Count; index < size; ++index)
			{
				if (piece.HasEffectState(prefab.effectsPreventingReplenished[index]))
				{
					effectsPreventsReplenish = true;
					break;
				}
			}

			if (effectsPreventsReplenish) return false;
			
			if (item.replenishCooldown > 0)
			{
				--item.replenishCooldown;
				return false;
			}

			item.flags &= ~ItemFlag.IsReplenishing;
			needSync = true;
			return true;
		}

		/// <summary>
		/// Undoes an exhaust by clearing the replenishing bit at this index. The cooldown value
		/// stays as it is, and an out-of-range index throws from the list indexer.
		/// </summary>
		public void CancelUseReplenishableAbility(int cardIndex)
		{
			var item = Items[cardIndex];
			item.flags &= ~ItemFlag.IsReplenishing;
			Items[cardIndex] = item;
			needSync = true;
		}

		/// <summary>
		/// Returns true at the first card that is not replenishing. Disabled flags are not checked,
		/// and an empty hand gives false.
		/// </summary>
		public bool HasAnyPlayableCards()
		{
			foreach (Item item in Items)
			{
				if (item.IsReplenishable)
				{
					if (item.IsReplenishing)
						continue;
					return true;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Compares cards in order only; gold and the replenishable count are not compared.
		/// </summary>
		public bool Equals(Inventory otherInventory)
		{
			if (Items.Count != otherInventory.Items.Count)
				return false;

			for (int suitIndex = 0; suitIndex < Items.Count; suitIndex++)
			{
				if (Items[suitIndex].Equals(otherInventory.Items[suitIndex]) == false)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Writes gold, the replenishable count and the card count, then four ints per card.
		/// Deserialize reads the same order, so the two must change together.
		/// </summary>
		public void SerializeTo(GameStateBinaryWriter binaryWriter)
		{
			binaryWriter.Write(goldAmount);
			binaryWriter.Write(numberOfReplenishableCards);
			binaryWriter.Write(Items.Count);
			for (int index = 0, size = Items.Count; index < size; ++index)
			{
				binaryWriter.Write((int)Items[index].abilityKey);
				binaryWriter.Write((int)Items[index].flags);
				binaryWriter.Write(Items[index].originalOwner);
				binaryWriter.Write(Items[index].replenishCooldown);
			}
		}
		
		/// <summary>
		/// Builds a new inventory from the stream, with needSync starting false. A truncated stream
		/// makes ReadInt32 throw EndOfStreamException.
		/// </summary>
		public static Inventory Deserialize(BinaryReader binaryReader)
		{
			var inventory = new Inventory();
			inventory.goldAmount = binaryReader.ReadInt32();
			inventory.numberOfReplenishableCards = binaryReader.ReadInt32();
			int numberOfItems = binaryReader.ReadInt32();
			for (int index = 0; index < numberOfItems; ++index)
			{
				inventory.Items.Add(new Item
				{
					abilityKey = (AbilityKey)binaryReader.ReadInt32(),
					flags = (ItemFlag)binaryReader.ReadInt32(),
					originalOwner = binaryReader.ReadInt32(),
					replenishCooldown = binaryReader.ReadInt32()
				});
			}

			return inventory;
		}


		/// <summary>
		/// Lists the gold and each card's ability key followed by a comma, for example "[Inventory
		/// (gold: 5) (abilities: A, B, )".
		/// </summary>
		public override string ToString()
		{
			stringBuilder.Clear();
			stringBuilder.AppendFormat("[Inventory (gold: {0}) (abilities: ", goldAmount);
			foreach (var item in Items)
			{
				stringBuilder.Append(item).Append(", ");
			}
			stringBuilder.Append(")");
			return stringBuilder.ToString();
		}
	}
}
