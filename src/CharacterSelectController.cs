/*
 * Runs the hero-selection step. PrepareAndShow stores the assigned spawn tile and rotation on the
 * board model, puts a highlight arrow on that tile, creates the selection view and gives it the
 * excluded and allowed hero lists. Init has to run first, because it caches the controllers that
 * PrepareAndShow and SelectCharacter use. In PVP a selection timer also runs, and when it expires
 * a random allowed hero is picked. SelectCharacter is reached either from the view's callback or
 * from the timer; it stops the timer, plays audio, requests placement and removes the picker.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.PlayerData;
using Boardgame.PrefabRegistries;
using System;
using UnityEngine;
using Boardgame;
using Fidelity.UnityMisc;
using Boardgame.NonVR;

public class CharacterSelectController : StartupBehaviour
{
	private PlayerDataController _playerDataController;
	private CharacterSelectView _view;
	private PVPTimerController _timerController;
	private TileHighlightController _tileHighlightController;


	public override void InternalSetup()
	{
	}

	/// <summary>
	/// Caches these controllers from gameContext; later methods dereference them without null
	/// checks, so this must run before PrepareAndShow.
	/// </summary>
	public override void Init()
	{
		_playerDataController = gameContext.playerDataController;
		_timerController = gameContext.pvpTimerController;
		_tileHighlightController = gameContext.tileHighlightController;
	}

	public void PrepareAndShow(IntPoint2D spawnTile, float rotation, int dreadModeId, Transform levelSpawnRoot, int heroSelectionOrder, Action onShowHandMenuClicked)
	{
		gameContext.boardModel.assignedSpawnTile = spawnTile;
		gameContext.boardModel.assignedSpawnRotation = rotation;

		Vector3 spawnPoint = gameContext.boardModel.GetLocalPosForTile(spawnTile);
		// The arrow is parented to levelSpawnRoot and given the board-local tile position, so it
		// sits on the tile in that root's space.
		GameObject arrow = Instantiate(CommonRegistry.Instance.highlightArrow, levelSpawnRoot);
		arrow.transform.localPosition = spawnPoint;
		var characterSelectGO = Instantiate(PrefabRegistry.Instance.characterSelection);
		var characterSelectView = Find.ComponentOnGameObject<CharacterSelectView>(this, characterSelectGO);
		_view = characterSelectView;
		_view.Show();
        DataKeys.BoardPieceId[] excludedCharacters = null;
		var dreadData = _playerDataController.GetDreadById(dreadModeId);
		// If no dread mode matches dreadModeId, the exclusion list stays null and is passed to the
		// view as null.
		excludedCharacters = (dreadData == null) ? null : dreadData.ExcludedPlayableBoardPieceIds;

        DataKeys.BoardPieceId[] allowedHeroes = null;
        // Outside PVP, allowedHeroes stays null and no timer or starting-position highlights are
        // set up.
        if (GameHub.GetGameMode == GameHub.GameMode.PVP)
        {
            allowedHeroes = gameContext.pvpGameConfiguration.GetAllowedHeroes();
	        _timerController.StartTimer(PVPGameConfiguration.Instance.HeroSelectionTime);
	        // SelectCharacter removes this handler again, together with stopping the timer.
	        _timerController.TimerExpired += OnTimerExpired;
            
            _tileHighlightController.EnablePVPStartingPositionHighlights(PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID));
        }
		characterSelectView.Init(arrow, _playerDataController, SelectCharacter, onShowHandMenuClicked, excludedCharacters, allowedHeroes);

		if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
		{
			characterSelectView.ShowSelectionOrderText(heroSelectionOrder);
		}	

		CameraMoveAndScaleControl.instance.AutoTeleportAvatar();
	}

	

	/// <summary>
	/// True once PrepareAndShow has created a view; Show and Hide dereference _view without
	/// checking, so they need this to be true.
	/// </summary>
	public bool IsCharacterSelectionActive => _view != null;
	public bool IsCharacterSelectionVisible => IsCharacterSelectionActive && _view.gameObject.activeSelf;
	public void Show()
	{
		_view.Show();
		_view.gameObject.SetActive(true);
	}

	public void Hide()
	{
		_view.gameObject.SetActive(false);
	}
	/// <summary>
	/// The view is ticked only while it exists and its GameObject is active, so Hide also pauses
	/// Tick.
	/// </summary>
	private void Update()
	{
		//if active, tick it
		if (_view && _view.gameObject.activeSelf)
		{
			_view.Tick();
		}
	}

	private void OnTimerExpired()
	{
		//select a random character
		if (_view)
		{
			var allowedHeroes = gameContext.pvpGameConfiguration.GetAllowedHeroes();
			// The integer Range excludes its upper bound, so with 4 allowed heroes the index is 0
			// to 3.
			var hero = allowedHeroes[UnityEngine.Random.Range(0, allowedHeroes.Length)];
            SelectCharacter(hero);
        }
	}

	public void SelectCharacter(DataKeys.BoardPieceId boardPiece)
	{
		if (GameHub.GetGameMode == GameHub.GameMode.PVP)
		{
			_timerController.StopTimer(true);
			_timerController.TimerExpired -= OnTimerExpired;
		}
		// On non-VR platforms the sound is placed at the camera audio transform, otherwise at the
		// view.
		MotherbrainAudio.CharacterSelect(MotherbrainGlobalVars.IsRunningOnNonVRPlatform ? NonVRCameraAudio.Transform : _view.transform, boardPiece);
		gameContext.pieceAndTurnController.RequestPlacePlayerPiece(PlayerHub.MyPlayerID, boardPiece);
		_view.DestroyPiecePicker();
		CameraMoveAndScaleControl.instance.AutoTeleportAvatar();
	}
}
