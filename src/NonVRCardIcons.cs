/*
 * Lays out a centered horizontal row of card icons, choosing each icon by type from a fixed pool
 * and using a fallback when no type matches.
 */
using System.Collections.Generic;
using Boardgame.Cards;
using Prototyping;
using UnityEngine;

public class NonVRCardIcons : MonoBehaviour
{
    [SerializeField]
    private NonVRCardIcon[] cardIcons;

    [SerializeField]
    public NonVRCardIcon cardIconFallback;

    [SerializeField]
    private float iconWidth;

    [SerializeField]
    private float iconSpace;

    public void RenderIcons(List<CardIconData> cardIconDataList)
    {
        int count = cardIconDataList.Count;
        // Every pooled icon is hidden first so that icons from an earlier call don't remain; an
        // empty list leaves the row blank.
        HideIcons();
        
        // The row width is the icon widths plus the gaps between them. With width 10, space 2 and
        // three icons it is 34, so half is 17, and the centers 5, 17 and 29 become offsets -12, 0
        // and 12.
        float halfRowWidth = ((float) count * (iconWidth + iconSpace) - iconSpace) / 2f;
        List<float> iconCenters = new List<float>(count);
        float iconCenter = iconWidth * 0.5f;
        for (int i = 0; i < count; i++)
        {
            iconCenters.Add(iconCenter);
            iconCenter += iconWidth + iconSpace;
        }
        
        for (int j = 0; j < count; j++)
        {
            CardIconData cardIconData = cardIconDataList[j];
            // Each type maps to a single pooled icon. Two entries of the same type reuse that
            // icon, so only the later position and text remain.
            NonVRCardIcon cardIcon = GetCardIcon(cardIconData.iconType);
            cardIcon.transform.localPosition = new Vector3(iconCenters[j] - halfRowWidth, 0f, 0f);
            cardIcon.iconText.text = cardIconData.text;
            cardIcon.gameObject.SetActive(true);
        }
    }

    public void HideIcons()
    {
        for (int i = 0; i < cardIcons.Length; i++)
        {
            cardIcons[i].gameObject.SetActive(false);
        }

        cardIconFallback.gameObject.SetActive(false);
    }

    private NonVRCardIcon GetCardIcon(CardIconType cardIconType)
    {
        for (int i = 0; i < cardIcons.Length; i++)
        {
            if (cardIcons[i].iconType == cardIconType)
            {
                return cardIcons[i];
            }
        }

        // A type with no match logs a warning, and all such types share the fallback icon.
        RG.LogWarn("CardIconArrayUI", "No cardIcon found for CardIconType " + cardIconType + ". Will use fallback icon instead.");
        return cardIconFallback;
    }
}
