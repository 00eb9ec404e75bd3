/*
 * Applies player cosmetic choices to game objects by looking up prefabs in CosmeticsRegistry and
 * passing them to swapper components on the object. Hero pieces go through
 * ChangeCosmeticsForPiece: it picks the per-hero lookup from the board piece ID, swaps the hero
 * skin through SkinSwapper, then swaps the baseplate. Masks and gloves go to AvatarSkinSwapper and
 * dice to DiceAssets. Every lookup is a linear scan that takes the first registry entry whose
 * cosmeticID matches, so with duplicate IDs the earlier entry wins. A miss is logged and the
 * object keeps its current look.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Prototyping;
using UnityEngine;

internal static class CosmeticHandler
{
	private const string LOG_TAG = "CosmeticHandler";

	/// <summary>
	/// A null piece or a non-player piece is skipped without logging, and its baseplate is not
	/// touched either.
	/// </summary>
	public static void ChangeCosmeticsForPiece(DataKeys.PlayerCosmetics playerCosmetics, GameObject gameObject, Piece? piece)
	{
		if (piece != null && piece.IsPlayer())
		{
			ChangeCosmeticsForPiece(playerCosmetics, gameObject, piece.boardPieceId);
		}
	}
	/// <summary>
	/// The baseplate swap depends only on playerCosmetics.baseplateCosmetic, so it still runs when
	/// the hero skin lookup fails.
	/// </summary>
	public static void ChangeCosmeticsForPiece(DataKeys.PlayerCosmetics playerCosmetics, GameObject gameObject, DataKeys.BoardPieceId boardPieceId)
	{
		var pieceCosmetics = GetCosmeticsForPiece(playerCosmetics, boardPieceId);
		if (pieceCosmetics != null)
		{
			SwapHeroSkin(gameObject, pieceCosmetics);
		}
		else
		{
			// A null here usually follows a registry miss that the per-hero lookup already logged
			// as an error, so such a miss produces both the error and this warning.
			RG.LogWarn($"Could not find Cosmetic for piece {boardPieceId} in CosmeticRegistry", LOG_TAG);
		}

		ChangeBaseplateCosmetic(playerCosmetics.baseplateCosmetic, gameObject);
	}

	/// <summary>
	/// Each hero ID selects the matching field of playerCosmetics; HeroRogue uses the assassin
	/// cosmetic and map. Any other ID throws NullReferenceException instead of returning null. The
	/// Piece overload filters with IsPlayer first, but this BoardPieceId path passes its ID
	/// straight in.
	/// </summary>
	public static GameObject? GetCosmeticsForPiece(DataKeys.PlayerCosmetics playerCosmetics, DataKeys.BoardPieceId boardPieceId)
	{
		GameObject? pieceCosmetics;
		switch (boardPieceId)
		{
			case DataKeys.BoardPieceId.HeroGuardian:
				pieceCosmetics = GetGuardianCosmetic(playerCosmetics.guardianCosmetic);
				break;
			case DataKeys.BoardPieceId.HeroSorcerer:
				pieceCosmetics = GetSorcererCosmetic(playerCosmetics.sorcererCosmetic);
				break;
			case DataKeys.BoardPieceId.HeroRogue:
				pieceCosmetics = GetAssassinCosmetic(playerCosmetics.assasinCosmetic);
				break;
			case DataKeys.BoardPieceId.HeroHunter:
				pieceCosmetics = GetHunterCosmetic(playerCosmetics.hunterCosmetic);
				break;
			case DataKeys.BoardPieceId.HeroBard:
				pieceCosmetics = GetBardCosmetic(playerCosmetics.bardCosmetic);
				break;
			case DataKeys.BoardPieceId.HeroWarlock:
				pieceCosmetics = GetWarlockCosmetic(playerCosmetics.warlockCosmetic);
				break;
			case DataKeys.BoardPieceId.HeroBarbarian:
				pieceCosmetics = GetBarbarianCosmetic(playerCosmetics.barbarianCosmetic);
				break;
			default: throw new System.NullReferenceException($"Missing cosmetics implementation for boardPiece {boardPieceId}");
		}

		return pieceCosmetics;
	}


	/// <summary>
	/// Returns the prefab of the first guardianSkinMap entry with this ID; if none match, including
	/// when the map is empty, it logs an error and returns null.
	/// </summary>
	static GameObject? GetGuardianCosmetic(DataKeys.GuardianCosmetic guardianCosmetic)
	{
		for (int i = 0; i < CosmeticsRegistry.Instance.guardianSkinMap.Length; i++)
		{
			var guardianSkin = CosmeticsRegistry.Instance.guardianSkinMap[i];
			if (guardianSkin.cosmeticID == guardianCosmetic)
			{
				return guardianSkin.skinPrefab;
			}
		}
		RG.LogError($"Could not find Cosmetic for Guardian in CosmeticRegistry with ID: {guardianCosmetic}", LOG_TAG);
		return null;
	}

	/// <summary>
	/// On a failed lookup it returns early, so the object keeps its current skin; the error is
	/// already logged by the lookup.
	/// </summary>
	public static void ChangeGuardianCosmetic(DataKeys.GuardianCosmetic guardianCosmetic, GameObject gameObject)
	{
		GameObject? skinPrefab = GetGuardianCosmetic(guardianCosmetic);
		if (skinPrefab == null) return;

		SwapHeroSkin(gameObject, skinPrefab);
	}


	/// <summary>
	/// Same first-match scan as the guardian lookup, over hunterSkinMap.
	/// </summary>
	static GameObject? GetHunterCosmetic(DataKeys.HunterCosmetic hunterCosmetic)
	{
		for (int i = 0; i < CosmeticsRegistry.Instance.hunterSkinMap.Length; i++)
		{
			var hunterSkin = CosmeticsRegistry.Instance.hunterSkinMap[i];
			if (hunterSkin.cosmeticID == hunterCosmetic)
			{
				return hunterSkin.skinPrefab;
			}
		}
		RG.LogError($"Could not find Cosmetic for Hunter in CosmeticRegistry with ID: {hunterCosmetic}", LOG_TAG);
		return null;
	}
	public static void ChangeHunterCosmetic(DataKeys.HunterCosmetic hunterCosmetic, GameObject gameObject)
	{
		var skinPrefab = GetHunterCosmetic(hunterCosmetic);
		if (skinPrefab == null) return;

		SwapHeroSkin(gameObject, skinPrefab);
	}


	/// <summary>
	/// Same first-match scan as the guardian lookup, over sorcererSkinMap.
	/// </summary>
	static GameObject? GetSorcererCosmetic(DataKeys.SorcererCosmetic sorcererCosmetic)
	{
		for (int i = 0; i < CosmeticsRegistry.Instance.sorcererSkinMap.Length; i++)
		{
			var sorcererSkin = CosmeticsRegistry.Instance.sorcererSkinMap[i];
			if (sorcererSkin.cosmeticID == sorcererCosmetic)
			{
				return sorcererSkin.skinPrefab;
			}
		}
		RG.LogError($"Could not find Cosmetic for Sorcerer in CosmeticRegistry with ID: {sorcererCosmetic}", LOG_TAG);
		return null;
	}
	public static void ChangeSorcererCosmetic(DataKeys.SorcererCosmetic sorcererCosmetic, GameObject gameObject)
	{
		var skinPrefab = GetSorcererCosmetic(sorcererCosmetic);
		if (skinPrefab == null) return;

		SwapHeroSkin(gameObject, skinPrefab);
	}

	/// <summary>
	/// Same first-match scan, over assassinSkinMap; GetCosmeticsForPiece reaches it for HeroRogue.
	/// </summary>
	static GameObject? GetAssassinCosmetic(DataKeys.AssassinCosmetic assassinCosmetic)
	{
		for (int i = 0; i < CosmeticsRegistry.Instance.assassinSkinMap.Length; i++)
		{
			var assassinSkin = CosmeticsRegistry.Instance.assassinSkinMap[i];
			if (assassinSkin.cosmeticID == assassinCosmetic)
			{
				return assassinSkin.skinPrefab;
			}
		}
		RG.LogError($"Could not find Cosmetic for Assassin in CosmeticRegistry with ID: {assassinCosmetic}", LOG_TAG);
		return null;
	}

	public static void ChangeAssassinCosmetic(DataKeys.AssassinCosmetic assassinCosmetic, GameObject gameObject)
	{
		var skinPrefab = GetAssassinCosmetic(assassinCosmetic);
		if (skinPrefab == null) return;

		SwapHeroSkin(gameObject, skinPrefab);
	}

	/// <summary>
	/// Same first-match scan as the guardian lookup, over bardSkinMap.
	/// </summary>
	static GameObject? GetBardCosmetic(DataKeys.BardCosmetic bardCosmetic)
	{
		for (int i = 0; i < CosmeticsRegistry.Instance.bardSkinMap.Length; i++)
		{
			var bardSkin = CosmeticsRegistry.Instance.bardSkinMap[i];
			if (bardSkin.cosmeticID == bardCosmetic)
			{
				return bardSkin.skinPrefab;
			}
		}
		RG.LogError($"Could not find Cosmetic for Bard in CosmeticRegistry with ID: {bardCosmetic}", LOG_TAG);
		return null;
	}

	public static void ChangeBardCosmetic(DataKeys.BardCosmetic bardCosmetic, GameObject gameObject)
	{
		var skinPrefab = GetBardCosmetic(bardCosmetic);
		if (skinPrefab == null) return;

		SwapHeroSkin(gameObject, skinPrefab);
	}

	/// <summary>
	/// Same first-match scan as the guardian lookup, over warlockSkinMap.
	/// </summary>
	static GameObject? GetWarlockCosmetic(DataKeys.WarlockCosmetic warlockCosmetic)
	{
		for (int i = 0; i < CosmeticsRegistry.Instance.warlockSkinMap.Length; i++)
		{
			var warlockSkin = CosmeticsRegistry.Instance.warlockSkinMap[i];
			if (warlockSkin.cosmeticID == warlockCosmetic)
			{
				return warlockSkin.skinPrefab;
			}
		}
		RG.LogError($"Could not find Cosmetic for Warlock in CosmeticRegistry with ID: {warlockCosmetic}", LOG_TAG);
		return null;
	}

	public static void ChangeWarlockCosmetic(DataKeys.WarlockCosmetic warlockCosmetic, GameObject gameObject)
	{
		var skinPrefab = GetWarlockCosmetic(warlockCosmetic);
		if (skinPrefab == null) return;

		SwapHeroSkin(gameObject, skinPrefab);
	}


	/// <summary>
	/// Same first-match scan as the guardian lookup, over barbarianSkinMap.
	/// </summary>
	static GameObject? GetBarbarianCosmetic(DataKeys.BarbarianCosmetic barbarianCosmetic)
	{
		for (int i = 0; i < CosmeticsRegistry.Instance.barbarianSkinMap.Length; i++)
		{
			var barbarianSkin = CosmeticsRegistry.Instance.barbarianSkinMap[i];
			if (barbarianSkin.cosmeticID == barbarianCosmetic)
			{
				return barbarianSkin.skinPrefab;
			}
		}
		RG.LogError($"Could not find Cosmetic for Barbarian in CosmeticRegistry with ID: {barbarianCosmetic}", LOG_TAG);
		return null;
	}

	public static void ChangeBarbarianCosmetic(DataKeys.BarbarianCosmetic barbarianCosmetic, GameObject gameObject)
	{
		//confirm the id exists
		var skinPrefab = GetBarbarianCosmetic(barbarianCosmetic);
		if (skinPrefab == null) return;


		//change the skin
		SwapHeroSkin(gameObject, skinPrefab);
	}


	/// <summary>
	/// The mask goes through the AvatarSkinSwapper on this exact object, not on its children. Once
	/// an ID matches, a missing component logs and returns without scanning further entries.
	/// </summary>
	public static void ChangeMaskCosmetic(DataKeys.MaskCosmetic maskCosmetic, GameObject gameObject)
	{
		for (int i = 0; i < CosmeticsRegistry.Instance.maskSkinMap.Length; i++)
		{
			var maskSkinMap = CosmeticsRegistry.Instance.maskSkinMap[i];
			if (maskSkinMap.cosmeticID == maskCosmetic)
			{
				var avatarSkinSwapper = gameObject.GetComponent<AvatarSkinSwapper>();

				if (avatarSkinSwapper == null)
				{
					RG.LogError(LOG_TAG, "Avatar Skin Swapper not added to BlockAvatar!");
					return;
				}

				avatarSkinSwapper.SwapMask(maskSkinMap.maskPrefab);
				return;
			}
		}
		RG.LogError(LOG_TAG, $"Could not find Cosmetic for Mask in CosmeticRegistry with ID: {maskCosmetic}");
	}

	/// <summary>
	/// Same flow as the mask: the first matching entry's left and right prefabs go to
	/// AvatarSkinSwapper.
	/// </summary>
	public static void ChangeGloveCosmetic(DataKeys.GloveCosmetic gloveCosmeticID, GameObject gameObject, bool isMe)
	{
		for (int i = 0; i < CosmeticsRegistry.Instance.gloveSkinMap.Length; i++)
		{
			var gloveSkinMap = CosmeticsRegistry.Instance.gloveSkinMap[i];
			if (gloveSkinMap.cosmeticID == gloveCosmeticID)
			{
				var avatarSkinSwapper = gameObject.GetComponent<AvatarSkinSwapper>();
				
				if (avatarSkinSwapper == null)
				{
					RG.LogError(LOG_TAG, "Avatar Skin Swapper not added to BlockAvatar!");
					return;
				}

				avatarSkinSwapper.SwapGloves(gloveSkinMap.leftGlovePrefab, gloveSkinMap.rightGlovePrefab);
				
				// The HandTurnIndicator, searched in children, is rescaled for the glove only for
				// the local player, and is silently skipped if absent.
				if (isMe)
				{
					var hand = gameObject.GetComponentInChildren<HandTurnIndicator>();
					if (hand)
					{
						hand.ChangeScaleForGlove(gloveSkinMap.cosmeticID);
					}
				}

				return;
			}
		}
		RG.LogError(LOG_TAG, $"Could not find Cosmetic for Glove in CosmeticRegistry with ID: {gloveCosmeticID}");
	}

	public static void ChangeCosmeticsForDice12(DataKeys.Dice12Cosmetic dice12Cosmetic, GameObject gameObject)
	{
		for (int i = 0; i < CosmeticsRegistry.Instance.diceSkinMap.Length; i++)
		{
			var diceSkinMap = CosmeticsRegistry.Instance.diceSkinMap[i];
			if (diceSkinMap.cosmeticID == dice12Cosmetic)
			{
				var diceAssets = gameObject.GetComponent<DiceAssets>();
				// Without a DiceAssets component the match is consumed silently, with no log and
				// no swap.
				diceAssets?.SwapDiceSkin(diceSkinMap.dice12Prefab);
				return;
			}
		}
		RG.LogError(LOG_TAG, $"Could not find Cosmetic for Dice12 in CosmeticRegistry with ID: {dice12Cosmetic}");
	}

	/// <summary>
	/// Unlike the hero lookups, a miss here returns null without logging anything.
	/// </summary>
	public static GameObject? GetBasePlateCosmetic(DataKeys.BaseplateCosmetic baseplateCosmetic)
	{
		for (int i = 0; i < CosmeticsRegistry.Instance.baseplateMap.Length; i++)
		{
			var baseplateMap = CosmeticsRegistry.Instance.baseplateMap[i];
			if (baseplateMap.cosmeticID == baseplateCosmetic)
			{
				return baseplateMap.basePlatePrefab;
			}
		}
		return null;
	}

	public static void ChangeBaseplateCosmetic(DataKeys.BaseplateCosmetic baseplateCosmetic, GameObject gameObject)
	{
		for (int i = 0; i < CosmeticsRegistry.Instance.baseplateMap.Length; i++)
		{
			var baseplateMap = CosmeticsRegistry.Instance.baseplateMap[i];
			if (baseplateMap.cosmeticID == baseplateCosmetic)
			{
				// The baseplate goes through the same SkinSwapper as the hero skin; a missing
				// component logs and stops the scan.
				var skinSwapper = gameObject.GetComponent<SkinSwapper>();
				if (skinSwapper == null)
				{
					RG.LogError(LOG_TAG, $"Could not find the Hero Skin Swap component!");
					return;
				}
				skinSwapper.SwapBaseplate(baseplateMap.basePlatePrefab);
				return;
			}
		}
		RG.LogError(LOG_TAG, $"Could not find Cosmetic for Baseplate in CosmeticRegistry with ID: {baseplateCosmetic}");
	}

	/// <summary>
	/// Shared last step for every hero skin change; the SkinSwapper must be on pieceGO itself,
	/// otherwise the skin is left unchanged after an error is logged.
	/// </summary>
	private static void SwapHeroSkin(GameObject pieceGO, GameObject newSkin)
	{
		var heroSkinSwapper = pieceGO.GetComponent<SkinSwapper>();

		if (heroSkinSwapper == null)
		{
			RG.LogError(LOG_TAG, $"Could not find the Hero Skin Swap component!");
			return;
		}

		heroSkinSwapper.SwapHeroSkin(newSkin);
	}
}
