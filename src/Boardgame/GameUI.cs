/*
 * Static entry points through which other game code updates in-game UI: the hand turn indicator,
 * team chat indicators on avatars, wrist and HUD, a camera message, and speech from pieces. Every
 * method goes through the static instance set in InternalSetup and cleared in OnDestroy, so calls
 * only work while this component is set up. UI parts come from the avatar controller or from
 * prefabs placed under the prefab registry's default spawn holder.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using Boardgame.Sound;
using Boardgame.PrefabRegistries;
using Boardgame.BoardEntities;
using Boardgame;

namespace Boardgame
{
    public class GameUI : StartupBehaviour
    {
        static GameUI instance;
        /// <summary>
        /// Kept across calls and not cleared in OnDestroy. Unity's overloaded null check treats a
        /// destroyed component as null, so ShowCameraMessage then makes a new one.
        /// </summary>
        static UiMessageText cameraMessageText;

        public override void InternalSetup()
        {
            instance = this;
        }

        public override void Init()
        {

        }

        void OnDestroy()
        {
            instance = null;
        }

        public void OnLeftRoom()
        {

        }

        #region TurnIndicator
        public static void UpdateHandTurnIndicator(List<HandTurnIndicator.TurnSettings> turnSettings, bool isMyTurn, Piece piece)
        {
            HandTurnIndicator handTurnIndicator = instance.gameContext.avatarController.GetHandTurnIndicator();
            if (handTurnIndicator == null || handTurnIndicator.isActiveAndEnabled == false) { return; }

            // The cosmetics config is given before the first UpdateTurnOrder; this method reads
            // isInited but does not set it.
            if (!handTurnIndicator.isInited)
            {
                handTurnIndicator.SetCosmeticsArtConfig(instance.gameContext.commonRegistry.cosmeticsArtConfigRegistry);
            }

            handTurnIndicator.UpdateTurnOrder(turnSettings, isMyTurn, piece);
        }

        public static void HideAndResetHandTurnIndicator()
        {
            HandTurnIndicator handTurnIndicator = instance.gameContext.avatarController.GetHandTurnIndicator();
            if (handTurnIndicator == null) { return; }

            handTurnIndicator.Hide();
        }
        #endregion

        #region TeamChat

        /// <summary>
        /// Avatar chat info is toggled for every player in PlayerHub, but the wrist and HUD panels
        /// only for the local player's slot.
        /// </summary>
        public static void ShowTeamChatInfo(bool show)
        {
            foreach (var p in PlayerHub.Players)
            {
                AvatarTeamChatInfo avatarTeamChatInfo = instance.gameContext.avatarController.GetAvatarTeamChatInfo(p.Slot);
                // Unity's implicit bool conversion is false for a missing or destroyed component,
                // so such slots are skipped.
                if (avatarTeamChatInfo)
                {
                    avatarTeamChatInfo.gameObject.SetActive(show);
                }
            }

            WristTeamChatInfo wristTeamChatInfo = instance.gameContext.avatarController.GetWristTeamChatInfo(PlayerHub.MyPlayerSlot);
            if (wristTeamChatInfo)
            {
                wristTeamChatInfo.gameObject.SetActive(show);
            }

            AvatarHUDTeamChatInfo avatarHUDTeamChatInfo = instance.gameContext.avatarController.GetAvatarHUDTeamChatInfo(PlayerHub.MyPlayerSlot);
            if (avatarHUDTeamChatInfo)
            {
                avatarHUDTeamChatInfo.gameObject.SetActive(show);
            }
        }

        public static void ChangeTeamChatText(bool teamChatIsEnabled)
        {
            WristTeamChatInfo wristTeamChatInfo = instance.gameContext.avatarController.GetWristTeamChatInfo(PlayerHub.MyPlayerSlot);
            if (wristTeamChatInfo == null) { return; }

            wristTeamChatInfo.SetText(teamChatIsEnabled);
        }

        public static void ActivateAvatarTeamChatIcon(bool teamChatIsEnabled, int slot)
        {
            AvatarTeamChatInfo avatarTeamChatInfo = instance.gameContext.avatarController.GetAvatarTeamChatInfo(slot);
            if (avatarTeamChatInfo == null) { return; }

            avatarTeamChatInfo.SetIconActive(teamChatIsEnabled);
        }

        public static void ActivateAvatarHUDTeamChatIcon(bool teamChatIsEnabled, int slot)
        {
            AvatarHUDTeamChatInfo avatarHUDTeamChatInfo = instance.gameContext.avatarController.GetAvatarHUDTeamChatInfo(slot);
            if (avatarHUDTeamChatInfo == null) { return; }

            avatarHUDTeamChatInfo.SetText(teamChatIsEnabled);
        }
        #endregion


        /// <summary>
        /// Shows nothing while the game context has no prefab registry. Otherwise the text
        /// component is created on first use and then reused.
        /// </summary>
        public static void ShowCameraMessage(string message, float seconds)
        {
            if (instance.gameContext.prefabRegistry == null) { return; }

            if (cameraMessageText == null)
            {

                GameObject go = Instantiate(CommonRegistry.Instance.cameraMessageText, PrefabRegistry.Instance.DefaultSpawnHolder);
                cameraMessageText = Fidelity.UnityMisc.Find.ComponentOnGameObject<UiMessageText>(instance, go);
            }
            cameraMessageText.Show(message, seconds);
        }


        /// <summary>
        /// A piece that is missing, has zero health or is dead says nothing.
        /// </summary>
        public static void PieceDialouge(int pieceId, string text, PieceAndTurnController pieceAndTurnController, bool showWhosTalking = true)
        {
            Piece piece = pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);

            if (piece == null || piece.GetHealth() == 0 || piece.IsDead()) { return; }

            Transform spawnHolder = PrefabRegistry.Instance.DefaultSpawnHolder;
            // Reuses any active UiMessageText already under the spawn holder, which can be the one
            // ShowCameraMessage made from the same prefab; only if none is found is one taken from
            // the pool.
            UiMessageText messageComp = spawnHolder.GetComponentInChildren<UiMessageText>();
            if (messageComp == null)
            {

                PooledGameObject pooledMessage = GameObjectPool.Instance.AquireGameObject(CommonRegistry.Instance.cameraMessageText, spawnHolder, "");
                GameObject go = pooledMessage.gameObject;
                messageComp = Fidelity.UnityMisc.Find.ComponentOnGameObject<UiMessageText>(instance, go);
            }
            // When the speech finishes, the callback fades the same message out and hides it.
            messageComp.Speak(piece, text, showWhosTalking, delegate
            {
                messageComp.FadeOutAndHide(delegate { });
            });
        }
    }
}
