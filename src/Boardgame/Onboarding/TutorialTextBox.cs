/*
 * A world-space tutorial text box. ShowText picks a layout, sets the text and starts the
 * auto-close and delayed-button timers. Tick must be called every frame by its owner. It eases
 * scale and position toward the target set by MoveInPlayersFace, MoveInFrontOfAvatar or MoveTo,
 * turns the box toward the camera, runs the timers and blinks the button text. CloseTextBox hides
 * the box and fires the close callback once. Awake resolves the child objects, and SetGameContext
 * must run before Tick or any Move call, because they read avatar and board data from the context.
 */
using System;
using DarkTonic.MasterAudio;
using Fidelity.Localization;
using Onboarding;
using Prototyping;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Find = Fidelity.UnityMisc.Find;

namespace Boardgame.Onboarding
{
    public class TutorialTextBox : MonoBehaviour, ITutorialGUIController
    {
        /// <summary>
        /// Tick and all Move methods read avatar scale and board data from this context, so it must
        /// be set before they run.
        /// </summary>
        private GameContext gameContext;

        public CardTargetPointer targetPointer;
        GameObject tileHighlight;
        public GameObject bigBackground;
        public GameObject smallBackground;

        LocalizedText textFieldLocalizer;
        LocalizedText smallTextFieldLocalizer;
        TextMeshProUGUI buttonText;
        Image textImage;

        private Vector3 basePos;
        Vector3 pos;
        Vector3 targetMovePos;
        Vector3 targetTilePos;
        /// <summary>
        /// A sine phase that advances by 0.04 on each Tick while the pointer is shown, driving the
        /// highlight's scale bob.
        /// </summary>
        float tileHighlightBobCount;

        bool showPointer;
        bool isMoving;
        bool canShowSkipInfo;
        bool isShowingButton;

        float buttonBlinkCounter;               // Counter used to animate the blinking of the button text.
        /// <summary>
        /// A value of 0 or below means inactive. Tick counts these down only while they are
        /// positive and acts when they cross zero.
        /// </summary>
        float countdownToAutoClose = -1f;
        float countdownToShowButton = -1f;

        ClickableButton button;
        private SkipOnboardingInfo tutorialSkip;
        private Action onCloseCallback;

        /// <summary>
        /// The scale used while the pointer is shown, as after MoveTo with showPointer true. The
        /// default is 1.3 on every axis.
        /// </summary>
        public void SetGroundedTextboxScale(float scale)
        {
            groundedTextboxScale = Vector3.one * scale;
        }

        /// <summary>
        /// The reference avatar scale. Distances and the box scale are divided by it, so an avatar
        /// scale of 25 leaves them unchanged.
        /// </summary>
        private float defaultScale = 25f;
        private Vector3 groundedTextboxScale = Vector3.one * 1.3f;

        /// <summary>
        /// This becomes false after CloseTextBox or TempSuspendTextbox(true), or when any parent is
        /// inactive.
        /// </summary>
        public bool IsShowingText => gameObject.activeInHierarchy;

        public void SetGmExpression(GmExpression expression)
        {}

        public Transform GetAudioTransform()
        {
            return transform;
        }

        public void DestroyOnboarding()
        {
            // NOOP
        }

        private void Awake()
        {
            // Children are found by fixed names and paths under this object, so the prefab
            // hierarchy must match them.
            smallBackground = Find.ChildByName(this, "SmallBackground");
            bigBackground = Find.ChildByName(this, "Background");
            textFieldLocalizer = Find.ComponentOnChild<LocalizedText>(this, "TextBox/Canvas/Text");
            smallTextFieldLocalizer = Find.ComponentOnChild<LocalizedText>(this, "TextBox/Canvas/SmallText");
            buttonText = Find.ComponentOnChild<TextMeshProUGUI>(this, "TextBox/Canvas/ButtonText");
            textImage = Find.ComponentOnChild<Image>(this, "TextBox/Canvas/Image");
            tileHighlight = Find.ChildByName(this, "TileHighlight");
            button = Find.ComponentOnChild<ClickableButton>(this, "Button");
            // Clicking the button closes the box, which also fires any pending close callback.
            button.clickCallback = () => CloseTextBox();
            tutorialSkip = Find.ComponentOnChild<SkipOnboardingInfo>(this, "SkipOnboardingInfo");
            targetPointer = Find.ComponentOnChild<CardTargetPointer>(this, "TargetPointer");

            targetPointer.Deactivate();
            isMoving = false;
            showPointer = false;

            // basePos is captured once here. Clear moves the box back to it, and position easing
            // starts from it.
            basePos = transform.position;
            pos = basePos;
            targetMovePos = basePos;

            tileHighlight.SetActive(false);

            // The button starts visible until the first ShowText decides otherwise.
            ShowButton(true);
        }

        private void StartMoving()
        {
            targetPointer.Deactivate();
            isMoving = true;
        }

        public void SetGameContext(GameContext gameContext)
        {
            this.gameContext = gameContext;
        }

        public void Clear()
        {
            transform.position = basePos;
            // ShowText first replaces the callback with null and then closes on empty text. Clear
            // therefore hides the box and drops any pending close callback without invoking it.
            ShowText("", 0f, false, 0f, null, TutorialAction.Unknown, false);
            ShowButton(false);
        }

        /// <summary>
        /// The default yOffset is -7. Both values scale by avatar scale / 25: at avatar scale 50,
        /// dist 20 becomes 40 and -7 becomes -14.
        /// </summary>
        public void MoveInPlayersFace(float dist = 20f, float yOffset = 1.5f - 8.5f)
        {
            // when in face, no pointer and small scale
            StartMoving();
            showPointer = false;
            tileHighlight.SetActive(showPointer);

            float avatarScale = gameContext.avatarController.GetAvatarRoot(PlayerHub.MyPlayerSlot).localScale.x;
            dist = (dist * avatarScale) / defaultScale;
            yOffset = (yOffset * avatarScale) / defaultScale;

            Transform camTransform = RG.ActiveCamera.transform;
            Vector3 toPos = camTransform.forward;
            // Flattening and normalizing keep the box at the same horizontal distance whatever the
            // camera pitch. When looking straight down, the flattened vector is zero, so the box
            // lands directly below the camera at the yOffset.
            toPos.y = 0;
            toPos.Normalize();
            toPos = toPos * dist;
            toPos.y += yOffset;
            targetMovePos = camTransform.position + toPos;
        }

        public void MoveInFrontOfAvatar(float dist, float yOffset)
        {
            StartMoving();
            showPointer = false;
            tileHighlight.SetActive(showPointer);

            // This works like MoveInPlayersFace, but it is based on the local avatar's root and
            // facing instead of the camera's.
            Transform avatarRoot = gameContext.avatarController.GetAvatarRoot(PlayerHub.MyPlayerSlot);

            float avatarScale = avatarRoot.localScale.x;
            dist = (dist * avatarScale) / defaultScale;
            yOffset = (yOffset * avatarScale) / defaultScale;

            Vector3 toPos = avatarRoot.forward;
            toPos.y = 0;
            toPos.Normalize();
            toPos = toPos * dist;
            toPos.y += yOffset;
            targetMovePos = avatarRoot.position + toPos;
        }

        // Move to a tile's position on the board.
        public void MoveTo(Data.IntPoint2D tile, float height, bool showPointer)
        {
            // The board's local tile position is used directly as the target, for the highlight
            // and for the box.
            targetTilePos = gameContext.boardModel.GetLocalPosForTile(tile);

            Boardgame.BoardEntities.Piece piece = gameContext.pieceAndTurnController.FindPieceWithPosition(tile,
                PieceAndTurnController.SearchPiece.All);
            Vector3 towerPos = targetTilePos;

            // When a piece stands on the tile, the pointer aims at its height marker instead of
            // the tile itself.
            if (piece != null)
            {
                towerPos = piece.GetPieceInternalAssets().characterHeightMarker.position;
            }
            // The highlight is placed and reset to scale 1 only when the pointer is shown; Tick
            // then spins and bobs it.
            tileHighlight.SetActive(showPointer);
            if (showPointer)
            {
                targetPointer.SetTarget(towerPos);
                tileHighlight.transform.position = targetTilePos;
                tileHighlight.transform.localScale = Vector3.one;
            }

            StartMoving();
            // The pointer itself is activated by Tick on arrival, not here.
            this.showPointer = showPointer;
            // The box hovers the given height above the tile.
            targetMovePos = targetTilePos + new Vector3(0f, height, 0f);
        }

        public void Tick()
        {
            Vector3 targetScale;
            // With the pointer shown, the box uses the fixed grounded scale. Otherwise it follows
            // avatar scale / 25, so an avatar scale of 25 gives a scale of 1.
            if (showPointer)
            {
                targetScale = groundedTextboxScale;
            }
            else
            {
                targetScale = gameContext.avatarController.GetAvatarRoot(PlayerHub.MyPlayerSlot).localScale / defaultScale;
            }

            // Each Tick closes 14% of the remaining scale gap and 8% of the position gap, so the
            // easing speed depends on how often Tick is called.
            transform.localScale = Vector3.Lerp(transform.localScale, targetScale, 0.14f);

            pos = Vector3.Lerp(pos, targetMovePos, 0.08f);
            transform.position = pos;

            // Arrival is within 0.5 units. Clearing isMoving makes the pointer activate only once
            // per move.
            if (Vector3.Distance(pos, targetMovePos) <= 0.5f)
            {
                if (isMoving)
                {
                    isMoving = false;
                    if (showPointer)
                    {
                        targetPointer.Activate();
                    }
                }
            }            

            if (showPointer)
            {
                // Do the tile highlight stuff
                tileHighlight.transform.Rotate(Vector3.up, 1f);
                tileHighlight.transform.position = targetTilePos;

                tileHighlightBobCount += 0.04f;
                // The highlight's scale oscillates between 0.8 and 1.2.
                float bobScale = 1 + Mathf.Sin(tileHighlightBobCount) * 0.2f;
                tileHighlight.transform.localScale = new Vector3(bobScale, bobScale, bobScale);
            }

            Vector3 toCam = RG.ActiveCamera.transform.position - transform.position;
            // Zeroing y makes the box turn only around the vertical axis to face the camera.
            toCam.y = 0;
            transform.forward = toCam;

            // See if the tutorial shuold close
            if (countdownToAutoClose > 0f)
            {
                countdownToAutoClose -= Time.deltaTime;
                if (countdownToAutoClose <= 0f)
                {
                    CloseTextBox();
                }
            }

            // See if the tutorial button should appear.
            if (countdownToShowButton > 0f)
            {
                countdownToShowButton -= Time.deltaTime;
                if (countdownToShowButton <= 0f)
                {                    
                    ShowButton(true);                    
                }
            }

            // Animate the button.
            if (isShowingButton)
            {
                buttonBlinkCounter += Time.deltaTime;
                // The text stays visible for 1.5 s and hidden for 0.5 s, and the cycle repeats.
                float blinkTime = buttonText.gameObject.activeInHierarchy ? 1.5f : 0.5f;
                if (buttonBlinkCounter > blinkTime)
                {
                    buttonBlinkCounter = 0f;
                    buttonText.gameObject.SetActive(!buttonText.gameObject.activeInHierarchy);
                }
            }

        }

        /// <summary>
        /// The callback is cleared before it is invoked, so it runs at most once per ShowText.
        /// Deactivating the object stops Tick only if Tick's caller checks IsShowingText.
        /// </summary>
        public void CloseTextBox()
        {
            targetPointer.Deactivate();            
            gameObject.SetActive(false);
            // Backgrounds and text fields are also switched off, so the next ShowText starts from
            // a known layout.
            smallBackground.SetActive(false);
            bigBackground.SetActive(false);
            smallTextFieldLocalizer.gameObject.SetActive(false);
            textFieldLocalizer.gameObject.SetActive(false);
            Action callback = onCloseCallback;
            onCloseCallback = null;
            callback?.Invoke();
        }

        /// <summary>
        /// The active state is remembered at suspend time, so resuming reactivates only a box that
        /// was showing. A second suspend while already hidden records false, and the box then stays
        /// hidden on resume.
        /// </summary>
        private bool wasActive;
        public void TempSuspendTextbox(bool suspend)
        {
            if (suspend)
            {
                wasActive = gameObject.activeSelf;
                if (wasActive)
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                if (wasActive)
                {
                    gameObject.SetActive(true);
                }
            }
        }

        public void ShowText(string text, float timeUntilAutoClose, bool showButton, float timeUntilButtonIsShown, Sprite img, TutorialAction action,
            bool isPersistentGoal, Action onCloseCallback = null)
        {
            // The previous callback is dropped without firing. With empty text, the new callback
            // fires immediately through CloseTextBox.
            this.onCloseCallback = onCloseCallback;
            // Only the empty string closes the box; null does not take this branch.
            if (text == "")
            {
                CloseTextBox();
            }
            else
            {
                // With an image, the small background and small text field are used. Otherwise the
                // big background and main text field are used.
                if (img != null)
                {
                    textImage.sprite = img;
                    smallBackground.SetActive(true);
                    bigBackground.SetActive(false);

                    smallTextFieldLocalizer.gameObject.SetActive(true);
                    textFieldLocalizer.gameObject.SetActive(false);
                    textImage.gameObject.SetActive(true);
                }
                else
                {
                    smallBackground.SetActive(false);
                    bigBackground.SetActive(true);

                    smallTextFieldLocalizer.gameObject.SetActive(false);
                    textFieldLocalizer.gameObject.SetActive(true);
                    textImage.gameObject.SetActive(false);
                }
                gameObject.SetActive(true);
                
                // With showButton true and a delay of 0 or less, the button appears now. With a
                // positive delay, it stays hidden and the countdown is set; for example, (true, 2)
                // shows it after 2 s of Ticks. With showButton false, it stays hidden.
                ShowButton(ShouldShowButtonImmediately(showButton, timeUntilButtonIsShown));                
               
                buttonBlinkCounter = 0f;
                // Each ShowText restarts the auto-close timer with the new value.
                countdownToAutoClose = timeUntilAutoClose;
                countdownToShowButton = ShouldShowButtonLater(showButton, timeUntilButtonIsShown) ? timeUntilButtonIsShown : 0f;

                (img == null ? textFieldLocalizer : smallTextFieldLocalizer).ShowRawText(text);               

                // Skip info is only ever enabled here, never disabled.
                if (canShowSkipInfo)
                {
                    tutorialSkip.EnableSkipInfo(true);
                }
            }
        }

        bool ShouldShowButtonImmediately(bool show, float timeUntilShow)
        {
            return show && timeUntilShow <= 0f;
        }

        bool ShouldShowButtonLater(bool show, float timeUntilShow)
        {
            return show && timeUntilShow > 0f;
        }

        void ShowButton(bool show)
        {                        
            button.gameObject.SetActive(show);
            buttonText.gameObject.SetActive(show);
            isShowingButton = show;
            // Resetting the counter starts the blink cycle from its beginning.
            buttonBlinkCounter = 0f;
        }

        public bool CanShowSkipInfo(bool allow)
        {
            // The assignment's value is returned, so this always returns allow.
            return canShowSkipInfo = allow;
        }

        public void ResetSkipAnimation()
        {
            tutorialSkip.ResetAnimation();
        }
    }
}
