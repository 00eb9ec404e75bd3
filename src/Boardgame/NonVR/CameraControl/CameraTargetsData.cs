/*
 * Holds the camera targets known to the desktop camera, split into all characters, local
 * characters and remote characters, plus one shared action target created at construction.
 * AddTarget and RemoveTarget keep the lists in step, and ThisTurnCharacter tracks which character
 * the current turn belongs to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prototyping;

namespace Boardgame.NonVR.CameraControl
{
	[Serializable]
	public class CameraTargetsData
	{
		public Action<CameraTargetBase> PlayerLocalPieceRegistered;
			
		public readonly List<CameraTargetBase> allTargets = new List<CameraTargetBase>();
		public readonly List<CameraTargetBase> activeTargets = new List<CameraTargetBase>();
		public readonly List<CameraTargetBase> localCharacters = new List<CameraTargetBase>();
		public readonly List<CameraTargetBase> remoteCharacters = new List<CameraTargetBase>();
		public readonly List<CameraTargetBase> allCharacters = new List<CameraTargetBase>();

		private readonly CameraTargetBase actionTarget;
		private CameraTargetBase _thisTurnCharacter;
			
		/// <summary>
		/// Falls back to the first character when none is set or the set one was destroyed, since
		/// Unity's == treats destroyed objects as null; with no characters it returns that null
		/// value.
		/// </summary>
		public CameraTargetBase ThisTurnCharacter
		{
			get
			{
				if (_thisTurnCharacter == null)
				{
					if (allCharacters.Count == 0)
					{
						LogWarning("Broken game state! There are no reported characters in the scene.");	
					}
					else
					{
						return allCharacters[0];	
					}
				}
					
				return _thisTurnCharacter;
			}
			private set => _thisTurnCharacter = value;
		}
			
		public CameraTargetsData()
		{
			var actionTargetGO = new GameObject("Camera action target");
			// The action target survives scene loads, and this instance keeps it for its whole
			// life.
			UnityEngine.Object.DontDestroyOnLoad(actionTargetGO);
			actionTarget = actionTargetGO.AddComponent<CameraTargetAction>();
			AddTarget(actionTarget);
		}

		public void AddTarget(CameraTargetBase target)
		{
			// Duplicates are ignored, so repeated registration leaves every list unchanged.
			if (allTargets.Contains(target))
			{
				return;
			}
			
			Log("Register camera target: " + target.name);
			allTargets.Add(target);
				
			if (target.targetType == CameraTargetType.Character)
			{
				allCharacters.Add(target);

				// Characters are sorted by comparing their player ID with the local player's; the
				// event fires before the target joins localCharacters.
				if (target.boardPieceContext.playerId == target.boardPieceContext.gameContext.pieceAndTurnController.LocalPlayerId())
				{
					PlayerLocalPieceRegistered?.Invoke(target);
					localCharacters.Add(target);
				}
				else
				{
					remoteCharacters.Add(target);
				}
			}
		}

		public void RemoveTarget(CameraTargetBase target)
		{
			// Removes the target from every list; a list that lacks the target is left unchanged.
			allTargets.Remove(target);
			allCharacters.Remove(target);
			activeTargets.Remove(target);
			localCharacters.Remove(target);
			remoteCharacters.Remove(target);
		}

		public int CharacterCount()
		{
			return allCharacters.Count;
		}

		public void SetThisTurnCharacter(int pieceId)
		{
			foreach (var character in allCharacters)
			{
				if (character.boardPieceContext.pieceId == pieceId)
				{
					ThisTurnCharacter = character;
					return;
				}
			}
			// On a miss the previously selected character stays selected.
			LogError("Unable to find this turn character");
		}

		public bool IsMyGrabbable(Grabbable who)
		{
			for (int i = 0; i < localCharacters.Count; i++)
			{
				if (localCharacters[i].grabbable == who)
				{
					return true;
				}
			}
			return false;
		}

		public bool HasAnyLocalCharacter()
		{
			return localCharacters.Count > 0;
		}

		/// <summary>
		/// Moves and returns the one shared action target, so every caller sees the latest
		/// position.
		/// </summary>
		public CameraTargetBase GetActionTargetAtPostion(Vector3 position)
		{
			SetActionTargetPosition(position);
			return actionTarget;
		}

		public CameraTargetBase GetActionTarget()
		{
			return actionTarget;
		}

		public void SetActionTargetPosition(Vector3 position)
		{
			actionTarget.transform.position = position;
		}

		private void Log(string text)
		{
		}

		private void LogWarning(string text)
		{
		}

		private void LogError(string text)
		{
			RG.LogError("[" + GetType().Name + "] " + text);
		}
	}
}
