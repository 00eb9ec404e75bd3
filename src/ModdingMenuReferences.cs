/*
 * Holds Inspector references for the mods menu: the installed-count text and its localization key,
 * one name/author/version text set per mod slot, the page number text, and the previous and next
 * page buttons.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ModdingMenuReferences : MonoBehaviour
{
    [Serializable]
    public class ModMenuInformation
    {
        public TextMeshPro name;
        public TextMeshPro author;
        public TextMeshPro version;
    }
    public TextMeshPro numberOfModsInstalledText;
    public string installedCountLocalizationKey = "Ui/mods/installedCount";
    public List<ModMenuInformation> modsReferences;
    public TextMeshPro pageNumberText;
    public ClickableButton previousPageButton;
    public ClickableButton nextPageButton;
}
