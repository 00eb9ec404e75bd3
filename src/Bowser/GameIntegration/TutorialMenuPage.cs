/*
 * Pages through tutorial entries in the player menu. The constructor fills the window header,
 * wires next and previous buttons that wrap around the page count, and shows the current page.
 * ChangePage loads the localized header and body text and an "n/total" counter. It also sets a
 * sprite that may be swapped for an image matching the controller in use.
 */
using Bowser.Interaction;
using Fidelity.Localization;
using Fidelity.Singleton;
using System.Collections.Generic;
using TMPro;

namespace Bowser.GameIntegration
{
    public class TutorialMenuPage : IPlayerMenuPage
    {
        /// <summary>
        /// Appended to a page's text key to form the key of its header text.
        /// </summary>
        private const string HEADER_POSTFIX = "Header";

        private readonly TutorialMenuPageData data;
        private readonly Locale locale;
        /// <summary>
        /// Read once; with no pages, the constructor's ChangePage(0) throws on the empty array.
        /// </summary>
        private readonly int numberOfPages;
        private readonly List<Selectable3D> allSelectables;

        private int currentPageIndex = 0;

        public TutorialMenuPage(TutorialMenuPageData data)
        {
            this.data = data;
            this.locale = Singleton<Locale>.Instance;
            this.numberOfPages = data.tutorialPageContents.Length;

            // The "{0}" in the header template is replaced with another localized string.
            data.windowHeader.text = locale.GetString("Parea/Tutorial/WindowHeader")
                .Replace("{0}", locale.GetString("Parea/HeroesHangout"));

            allSelectables = new List<Selectable3D>
            {
                data.nextPageSelectable,
                data.previousPageSelectable
            };

            // Adding numberOfPages before the modulo keeps the index non-negative; with 3 pages,
            // next from 2 gives (2+1+3)%3 = 0 and previous from 0 gives (0-1+3)%3 = 2.
            data.nextPageSelectable.AddOnClicked(() => ChangePage((this.currentPageIndex + 1 + numberOfPages) % numberOfPages));
            data.previousPageSelectable.AddOnClicked(() => ChangePage((this.currentPageIndex - 1 + numberOfPages) % numberOfPages));

            ChangePage(this.currentPageIndex);
        }

        private void ChangePage(int newPageIndex)
        {
            currentPageIndex = newPageIndex;
            var currentPageContent = data.tutorialPageContents[currentPageIndex];
            var textKey = currentPageContent.textKey;

            data.tutorialHeaderText.text = locale.GetString($"{textKey}{HEADER_POSTFIX}");
            data.tutorialText.text = locale.GetString(textKey);
            data.pageCounter.text = $"{currentPageIndex + 1}/{numberOfPages}";

            // The default sprite is set first and stays unless a controller-specific image
            // matches.
            data.tutorialImage.sprite = currentPageContent.defaultImage;
            if (currentPageContent.useControllerSpecificImage)
            {
                ControllerType controllerType = BowserXR.GetLatestControllerType();
                // A page can force a controller type for testing; None means the latest detected
                // controller is used.
                if (currentPageContent.debugEnforceController != ControllerType.None)
                {
                    controllerType = currentPageContent.debugEnforceController;
                }

                // supportedControllers and controllerImages are matched by index; an unlisted
                // controller (index -1) or a missing image keeps the default sprite.
                int index = System.Array.IndexOf(currentPageContent.supportedControllers, controllerType);
                if (index >= 0 && index < currentPageContent.controllerImages.Length)
                {
                    data.tutorialImage.sprite = currentPageContent.controllerImages[index];
                }
            }
        }

        public void Hide()
        {
            data.pageRoot.SetActive(false);
        }

        public void Show()
        {
            // Reloading the page on show lets text and the controller-specific image reflect the
            // current locale and controller.
            ChangePage(this.currentPageIndex);
            data.pageRoot.SetActive(true);
        }

        public void Stop()
        {
        }

        public void Tick()
        {
        }

        public void OnMenuClosed()
        {
        }

        /// <summary>
        /// Only the two navigation buttons are toggled.
        /// </summary>
        public void SetPageHiddenByPopup(bool hidden)
        {
            foreach (Selectable3D selectable in allSelectables)
            {
                selectable.IsInteractable = !hidden;
            }
        }
    }
}
