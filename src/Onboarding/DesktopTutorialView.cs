/*
 * Drives the desktop tutorial's on-screen panel through IDesktopTutorialView: a sliding text box,
 * a character portrait with three expressions, a fitted image, and the continue and done
 * indicators. Init caches the children by path, records their rest positions, and starts
 * everything empty and off-screen. It runs once, either from Awake or from an explicit call.
 * ShowGUI tweens the text box and portrait between the recorded positions. The other setters
 * toggle children or forward to the glyph manager, exit button and skip info, so they depend on
 * Init having run first.
 */
using System;
using Boardgame.NonVR.Ui;
using Fidelity.Localization;
using Boardgame.Onboarding;
using Fidelity.UnityMisc;
using UnityEngine;
using UnityEngine.UI;

namespace Onboarding
{
    public class DesktopTutorialView : MonoBehaviour, IDesktopTutorialView
    {
        /// <summary>
        /// None hides both indicators, Continue shows the next arrow, and Done shows the checkmark.
        /// </summary>
        public enum TextButtonType
        {
            None,
            Continue,
            Done
        }

        /// <summary>
        /// Each value shows exactly one of the three portrait expression objects.
        /// </summary>
        public enum PortraitType
        {
            Default,
            Yaay,
            Ouch
        }

        GameObject textBox;
        GameObject portrait;
        GameObject imageHolder;
        GameObject imageDarkenBG;
        LocalizedText mainTextLocalizer;
        DesktopTutorialGlyphManager glyphManager;

        [SerializeField] SkipOnboardingInfo skipOnboardingInfo = null;
        [SerializeField] GameObject gamepadDisconnectPopup = null;
        [SerializeField] NonVrButton exitTutorialButton = null;
        GameObject nextArrow;
        GameObject checkMark;
        GameObject portraitDefault;
        GameObject portraitOuch;
        GameObject portraitYaay;
        Image image;
        float imageMaxWidth;
        float imageMaxHeight;
        /// <summary>
        /// Shown and hidden positions, recorded once in Init and used as tween targets by ShowGUI.
        /// </summary>
        float textBoxUpY;
        float textBoxDnY;
        float portraitShowX;
        float portraitHideX;
        bool isInitialized;

        void Awake()
        {
            Init();
        }

        #region IDesktopViewInterface   
        public void Init() // Needs to be Public to work with CI tests where Awake is not called
        {
            // A second run would read the text box and portrait after they were moved off-screen,
            // and would record the hidden positions as the shown ones.
            if ( isInitialized )
                return;

            isInitialized = true;
            
            textBox = Find.ChildByName( this, "Textbox" );
            portrait = Find.ChildByName( this, "CharacterPortrait" );
            imageHolder = Find.ChildByName( this, "ImageHolder" );
            imageDarkenBG = Find.ChildByName( this, "DarkenBackground" );
            mainTextLocalizer = Find.ComponentOnChild<LocalizedText>( this, "Textbox/Text" );
            glyphManager = Find.ComponentOnChild<DesktopTutorialGlyphManager>( this, "GlyphManager" );
            nextArrow = Find.ChildByName( this, textBox, "NextArrow" );
            checkMark = Find.ChildByName( this, textBox, "Checkmark" );
            portraitDefault = Find.ChildByName( this, portrait, "Card/ExpressionDefault" );
            portraitOuch = Find.ChildByName( this, portrait, "Card/ExpressionOuch" );
            portraitYaay = Find.ChildByName( this, portrait, "Card/ExpressionYaay" );
            image = Find.ComponentOnChild<Image>( this, imageHolder, "ImageSprite" );
            // The image rect as laid out in the scene becomes the bounding box that SetImage fits
            // sprites into.
            imageMaxWidth = image.rectTransform.rect.width;
            imageMaxHeight = image.rectTransform.rect.height;
            textBoxUpY = textBox.transform.localPosition.y;
            // Hidden means 400 units below the shown text box position and 600 units left of the
            // shown portrait.
            textBoxDnY = textBoxUpY - 400f;
            portraitShowX = portrait.transform.localPosition.x;
            portraitHideX = portraitShowX - 600f;
            mainTextLocalizer.ShowRawText( "" );

            SetShowTextButton( TextButtonType.None );
            SetCharacterPortrait( PortraitType.Default );
            SetText( "" );
            SetImage(null);

            // Snaps both elements to their hidden positions without tweening, so the panel starts
            // out of view.
            var pos = textBox.transform.localPosition;
            pos.y = textBoxDnY;
            textBox.transform.localPosition = pos;
            pos = portrait.transform.localPosition;
            pos.x = portraitHideX;
            portrait.transform.localPosition = pos;
        }

        public void ShowGUI( bool doShow )
        {
            var textBoxY = doShow ? textBoxUpY : textBoxDnY;
            var portraitX = doShow ? portraitShowX : portraitHideX;
            // Cancelling running tweens first keeps a show issued mid-hide, or the reverse, from
            // competing with the new tweens.
            LeanTween.cancel( textBox );
            LeanTween.cancel( portrait );
            var textTween = LeanTween.moveLocalY( textBox, textBoxY, 0.6f ).setEase( LeanTweenType.easeInOutSine );
            var portraitTween = LeanTween.moveLocalX( portrait, portraitX, 0.6f ).setEase( LeanTweenType.easeInOutSine )
                .setOnComplete( () =>
                {
                    // Resets the expression only after the hide finishes, so the next show starts
                    // neutral without a visible change while sliding out.
                    if (!doShow)
                        SetCharacterPortrait(PortraitType.Default);
                });

            // On show, the text box moves at once and the portrait follows 0.4 s later. On hide,
            // the portrait leaves after 0.1 s and the text box after 0.4 s. Each move takes 0.6 s.
            if ( doShow )
                portraitTween.setDelay( 0.4f );
            else
            {
                textTween.setDelay( 0.4f );
                portraitTween.setDelay( 0.1f ); // Hide seems to lag?
            }
        }

        public void SetGlyphsFromAction( TutorialAction tutorialAction )
        {
            glyphManager.SetGlyphsFromAction( tutorialAction );
        }

        public void SetText( string textKey )
        {
            // The argument goes through the glyph manager's formatting and is then shown with
            // ShowRawText.
            mainTextLocalizer.ShowRawText( glyphManager.FormatTextWithGlyphs( textKey ) );
        }

        public void SetShowTextButton(TextButtonType buttonType) 
        {
            nextArrow.SetActive(buttonType == TextButtonType.Continue);
            checkMark.SetActive(buttonType == TextButtonType.Done);
        }

        public void SetCharacterPortrait( PortraitType expression )
        {
            portraitDefault.SetActive( expression == PortraitType.Default );
            portraitOuch.SetActive( expression == PortraitType.Ouch );
            portraitYaay.SetActive( expression == PortraitType.Yaay );
        }
        
        public void SetImage( Sprite s )
        {
            // Null hides both the image and its darkening backdrop.
            imageDarkenBG.SetActive( s != null );
            image.gameObject.SetActive( s != null );
            image.sprite = s;
            if ( s != null )
            {
                var imageW = s.rect.width;
                var imageH = s.rect.height;
                // The longer side is set to its maximum and the other keeps the aspect ratio. For
                // example, a 200×100 sprite with a maximum width of 800 gives a ratio of 0.5 and a
                // size of 800×400. Square or taller sprites are fitted by height instead.
                if ( imageW > imageH )
                {
                    var ratio = imageH / imageW;
                    imageW = imageMaxWidth;
                    image.rectTransform.sizeDelta = new Vector2( imageW, imageW * ratio );
                }
                else 
                {
                    var ratio = imageW / imageH;
                    imageH = imageMaxHeight;
                    image.rectTransform.sizeDelta = new Vector2( imageH * ratio, imageH );;
                }
                // Marks the layout dirty so the new sizeDelta is picked up.
                image.SetLayoutDirty();
            }
        }

        public void SetGamepadDisconnectPopupVisible(bool isVisible)
        {
            // Relies on the serialized reference being assigned in the scene.
            gamepadDisconnectPopup.SetActive(isVisible);
        }

        public Transform GetTransformForAudio()
        {
            return transform;
        }

        public void AssignExitButtonCallback(Action exitAction)
        {
            // Forwards the exit action to the serialized exit button's click handler.
            exitTutorialButton.AssignClickCallback(exitAction);
        }

        public void ResetSkipAnimation()
        {
            skipOnboardingInfo.ResetAnimation();
        }
        #endregion
    }   
}
