/*
 * Shows and hides the end-of-game win screen on top of PostGameControllerBase. Initialize
 * instantiates the registry's win screen at double scale, 13 units up, and must run before the
 * other overrides, which all use winScreenView. ShowPostGameUI turns the board or avatar toward
 * the local player's slot before rotating the win screen to the player. On PS5 in multiplayer,
 * play again waits for a premium check callback before the base flow runs.
 */
using System;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Networking;
using UnityEngine;

public class PostGameController : PostGameControllerBase
{
    /// <summary>
    /// Null if the base field holds something other than a WinScreenView.
    /// </summary>
    WinScreenView winScreenView { get => winScreenViewBase as WinScreenView; set => winScreenViewBase = value; }

    public override void Initialize()
    {
        var winScreen = UnityEngine.Object.Instantiate(CommonRegistry.Instance.winScreen);
        winScreen.transform.localScale = new Vector3(2, 2, 2);
        winScreen.transform.localPosition = new Vector3(0, 13, 0);
        winScreenView = winScreen.GetComponent<WinScreenView>();
    }

    protected override void ShowPostGameUI(bool gameWasWon, int floorIndex, string sceneName)
    {
        EnableSkirmishSettingsView(GameHub.GameModeSkirmish);
        EnablePlayAgainView(false);
        // With AR on a plane, the board turns toward the player and keeps its placement; otherwise
        // the avatar's position, rotation, scale and tilt are reset for the slot.
        if (BaseARController.shared.IsAREnabledAndOnPlane())
        {
            gameContext.avatarController.RotateBoardToFacePlayerKeepingTheRelativePosition(PlayerHub.MyPlayerSlot);
        }
        else
        {
            gameContext.avatarController.ResetAvatarPositionRotationScaleTilt(PlayerHub.MyPlayerSlot, true);
        }
        
        winScreenView.RotateWinscreenToPlayer();

        winScreenView.mainMenuButton.gameObject.SetActive(true);
        winScreenView.gameObject.SetActive(true);
    }
    

    public override void HidePostGameUI()
    {
        base.HidePostGameUI();
        winScreenView.gameObject.SetActive(false);
    }

    public override void SetPlayAgainButton(bool enabled)
    {
        winScreenView.showPlayAgainButton.enabled = enabled;
        winScreenView.showPlayAgainButton.gameObject.SetActive(enabled);
        // The play-again screen itself is always hidden here, whichever way the button is set.
        winScreenView.playAgainScreen.SetActive(false);
    }

    protected override void OnPlayAgainClicked()
    {
        // Will near 100% always pass and not even outdated version of the game will be able to pass. 
        // Why we have this? Because of a bug on PS4 where they accidently let you join a game with premium but
        // you would create a room without premium (1-2025)
        if (MotherbrainGlobalVars.IsRunningOnPlayStation5 && GameHub.GetGameMode == GameHub.GameMode.Multiplayer)
        {
            IPs5Manager ps5Manager = Ps5ManagerFactory.GetOrCreatePs5Manager();
            ps5Manager.CheckPremiumRequest();
            // The callback is set after CheckPremiumRequest is called, and play again continues
            // only if ps5Manager invokes PremiumAccess.
            ps5Manager.PremiumAccess = () => { HostPlayAgain();};
        } else {
            base.OnPlayAgainClicked();
        }
    }

    /// <summary>
    /// Runs the base implementation directly, skipping this override's premium check.
    /// </summary>
    void HostPlayAgain() {
        base.OnPlayAgainClicked();
    }
}
