/*
 * Collects small UI contracts and data records. These cover end-turn countdown views,
 * height-aligned elements, HUD ticking and disconnect handling, tutorial chapter buttons, piece
 * names, presenters and status effect views. It also holds serializable settings for entries keyed
 * by game config type and for notification prompts.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Data;
using UnityEngine;

namespace Boardgame.Ui
{
    /// <summary>
    /// Serializable pair that links a game config type to an above-piece info key config.
    /// </summary>
    [Serializable]
    public struct EntryWithGameConfig
    {
        public GameConfigType gameConfigType;
        public AbovePieceInfoKeyConfig keyConfig;
    }

    public interface ICustomAbilityActionSelect
    {
        void ShowHoverTile(BoardModel boardModel, PieceAndTurnController pieceAndTurnController, Team attackerTeam, IntPoint2D attacker, IntPoint2D targetTile);
        void Clear();
    }

    public interface IEndTurnView
    {
        bool IsShowing { get; }
        void ShowCountdown();
        void UpdateCountdown(float progress);
        void HideCountdown();
    }

    /// <summary>
    /// Exposes what a vertical layout needs: a layer, height, visibility and bottom margin, with
    /// SetLocalYPos to place the element.
    /// </summary>
    public interface IHeightAlignable
    {
        int HeightLayer { get; }
        float Height { get; }
        bool IsShowing { get; }
        float BottomMargin { get; }
        void SetLocalYPos(float yPos);
    }

    public interface IHudController
    {
        void Tick();
        /// <summary>
        /// Receives both the disconnected player's id and their slot number.
        /// </summary>
        void OtherPlayerDisconnected(PlayerId disconnectedPlayerId, int playerSlot);
        void OnLocalPlayerDisconnects();
    }

    public interface IPVPTutorialChapterButton
    {
        IBasicButton Button { get; }
        void ShowAsCompleted();
        void ShowAsNotCompleted();
    }

    public interface IPieceNameController
    {
        NameViewBase GetNameView();
        string GetPieceName();
    }

    public interface IUIPresenter
    {
        void Show();
    }

    /// <summary>
    /// Inspector-editable placement and motion values for a notification prompt, with a string id
    /// and a button layout choice.
    /// </summary>
    [Serializable]
    public struct NotificationPromptSettings
    {
        public float freedomAngle;
        public float freedomDistance;
        public float positionSpeed;
        public float rotationSpeed;
        public float distance;
        public float motionDeteactionAngle;
        public string stringID;
        public Vector3 positionOffest;
        public NotificationPromptController.ButtonsLayoutType buttonsLayout;
    }

    public enum StatusEffectCmdAction
    {
        Show,
        Hide,
        Update,
        Sync,
    }

    /// <summary>
    /// Each change method gets the whole view model plus the single effect just added, removed or
    /// updated. SyncEffects takes only the model, and OnStatusEffectCycleUpdated passes the current
    /// index.
    /// </summary>
    public interface StatusEffectViewBase
    {
        void Init(BoardPieceContext boardPieceContext);
        void AddEffect(StatusEffectViewModel model, VisualStatusEffectData lastAddedEffect);
        void RemoveEffect(StatusEffectViewModel model, VisualStatusEffectData lastRemovedEffect);
        void UpdateDuration(StatusEffectViewModel model, VisualStatusEffectData lastUpdatedEffect);
        void SyncEffects(StatusEffectViewModel model);
        void OnStatusEffectCycleUpdated(StatusEffectViewModel model, int currentIndex);
    }
}
