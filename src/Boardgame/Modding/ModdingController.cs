/*
 * Shows a paged in-world menu of installed mods and records whether the game is modded. Init reads
 * ModdingAPI's list. With no mods it returns before creating anything, so IsModded stays false and
 * the menu stays null. Otherwise it instantiates the menu prefab under a new "Modding" object at
 * zero scale, fills in the count text and the first page, wires the page buttons, and starts a
 * coroutine that grows the menu into view. Paging keeps currentPage between 1 and numberOfPages
 * and re-reads the cached list on each click. ActivateModsMenu and DeactivateModsMenu check
 * IsModded because the menu exists only when mods were found.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Boardgame.Modding
{
    public class ModdingController : StartupBehaviour
    {
        /// <summary>
        /// Static, so the value is shared by all instances; the shown code only ever sets it to
        /// true.
        /// </summary>
        public static bool IsModded { get; private set; } = false;

        private CommonRegistry registry;

        private ModdingMenuReferences moddingMenuPrefab;
        private GameObject moddingGameObject;

        private int currentPage = 1;
        /// <summary>
        /// Must not exceed the number of slots in modsReferences, because UpdatePageInformation
        /// fills slots 0 to modsPerPage-1.
        /// </summary>
        private readonly int modsPerPage = 3;
        private int numberOfPages;

        public override void InternalSetup()
        {
        }

        public override void Init()
        {
            List<ModdingAPI.ModInformation> installedModsList = ModdingAPI.GetInstalledMods();
            int installedModsCount = installedModsList.Count;

            if (installedModsCount > 0)
            {
                IsModded = true;
            }
            else
            {
                return;
            }

            moddingGameObject = new GameObject("Modding");
            registry = CommonRegistry.Instance;
            moddingMenuPrefab = GameObject.Instantiate(registry.moddingMenuPrefab, moddingGameObject.transform);
            moddingMenuPrefab.transform.position = new Vector3(-30f, 25f, 0f);
            moddingMenuPrefab.transform.rotation = Quaternion.Euler(0f, -40f, 0f);
            // Zero scale keeps the menu invisible until ShowModsMenu grows it.
            moddingMenuPrefab.transform.localScale = Vector3.zero;

            moddingMenuPrefab.numberOfModsInstalledText.text = GetLocalizedTextWithArgument(moddingMenuPrefab.installedCountLocalizationKey, installedModsCount);

            // Ceiling division: 7 mods gives 7/3 = 2 pages, and the remainder of 1 adds a third
            // page; 6 mods gives exactly 2 pages.
            numberOfPages = installedModsCount / modsPerPage;
            if (installedModsCount % modsPerPage != 0) numberOfPages++;

            //Actually changes mod names, authors, versions
            UpdatePageInformation(installedModsList, installedModsCount);

            moddingMenuPrefab.previousPageButton.clickCallback = () => { OnPreviousPageClick(); };
            moddingMenuPrefab.nextPageButton.clickCallback = () => { OnNextPageClick(); };

            StartCoroutine(ShowModsMenu());
        }

        private void UpdatePageInformation(List<ModdingAPI.ModInformation> installedModsList, int installedModsCount)
        {
            //First, reset everything
            foreach (ModdingMenuReferences.ModMenuInformation modMenuInformation in moddingMenuPrefab.modsReferences)
            {
                // Clearing every slot first means that on a partial last page the unused slots
                // show blank. For example, page 3 of 7 mods fills only slot 0.
                modMenuInformation.name.text = "";
                modMenuInformation.author.text = "";
                modMenuInformation.version.text = "";
            }

            //Then, fill with mods/authors/version for this page
            int firstIndex = (currentPage - 1) * modsPerPage;
            // This is an exclusive end index, so page 2 covers indices 3, 4 and 5.
            int lastIndexAfter = currentPage * modsPerPage;

            int j = 0;
            for (int i = firstIndex; i < lastIndexAfter; i++)
            {
                // On the last page, indices past the end of the list are skipped and their slots
                // stay blank.
                if (installedModsCount > i)
                {
                    ModdingMenuReferences.ModMenuInformation modMenuInformation = moddingMenuPrefab.modsReferences[j];
                    modMenuInformation.name.text = installedModsList[i].name;
                    modMenuInformation.author.text = installedModsList[i].author;
                    modMenuInformation.version.text = "V" + installedModsList[i].version;
                    j++;
                }
            }

            //Change page text
            moddingMenuPrefab.pageNumberText.text = currentPage.ToString() + "/" + numberOfPages.ToString();
        }

        private string GetLocalizedTextWithArgument(string localizationKey, object value, bool prependWithWhiteSpace = false)
        {
            var locale = Fidelity.Singleton.Singleton<Fidelity.Localization.Locale>.Instance;
            // The localized text is used as a format string with the value as {0}; if the key is
            // missing, the key itself is shown and an error is logged.
            if (locale.TryGetString(localizationKey, out string returnValue))
            {
                returnValue = string.Format(returnValue, value);
                if (prependWithWhiteSpace) returnValue = " " + returnValue;
                return returnValue;
            }
            else
            {
                Prototyping.RG.LogError("Localization missing for " + localizationKey);
                return localizationKey;
            }
        }

        private void OnPreviousPageClick()
        {
            // This check stops paging below the first page.
            if (currentPage > 1)
            {
                currentPage--;

                List<ModdingAPI.ModInformation> installedModsList = ModdingAPI.GetInstalledMods();
                int installedModsCount = installedModsList.Count;
                UpdatePageInformation(installedModsList, installedModsCount);
            }
        }

        private void OnNextPageClick()
        {
            // This check stops paging past the last page.
            if (currentPage < numberOfPages)
            {
                currentPage++;

                List<ModdingAPI.ModInformation> installedModsList = ModdingAPI.GetInstalledMods();
                int installedModsCount = installedModsList.Count;
                UpdatePageInformation(installedModsList, installedModsCount);
            }
        }

        private IEnumerator ShowModsMenu()
        {
            // Waits two seconds, then scales the menu from 0 towards 0.75 over two seconds.
            yield return new WaitForSeconds(2f);
            float elapsedTime = 0;
            float duration = 2f;
            float progress = 0;

            // The loop ends only once progress exceeds 1, so the final frame can overshoot
            // slightly; progress 1.01 gives a scale of about 0.7575.
            while (progress <= 1f)
            {
                elapsedTime += Time.deltaTime;
                progress = elapsedTime / duration;
                moddingMenuPrefab.transform.localScale = Vector3.one * 0.75f * progress;
                yield return null;
            }

            yield return null;
        }

        public void ActivateModsMenu()
        {
            // Without mods Init never created the menu, so the method returns before touching it.
            if (!IsModded) return;
            moddingMenuPrefab.gameObject.SetActive(true);
        }

        public void DeactivateModsMenu()
        {
            if (!IsModded) return;
            moddingMenuPrefab.gameObject.SetActive(false);
        }
    }
}
