/*
 * Draws a piece's health and armor either as rows of colored segment images or, once maximum
 * health exceeds 20, as one stretched bar with a "current/max" text. SetupHealthBar must run
 * first: it clamps the limits, reuses the prefab's hp0 and armor images as templates, clones and
 * positions the rest and sizes the background plate, returning early when the hp bar count and
 * armor maximum match the last setup. SetHealth then only recolors segments, or resizes the single
 * bar, and in segment mode skips work when health, downed state and armor equal what was last
 * drawn.
 */
using System;
using Boardgame.Ui;
using Fidelity.UnityMisc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.BoardPiece;

public class HealthBarUI : HealthBarUIBase
{
	[SerializeField]
	private Color healthColor;

	[SerializeField]
	private Color health5Color;

	[SerializeField]
	private Color offColor;

	[SerializeField]
	private Color downedColor;

	[SerializeField]
	private Color armorColor;

	[SerializeField]
	private Color temporaryArmorColor;

	[SerializeField]
	private Transform uiExpandButton;

	private TextMeshProUGUI healthText;

	/// <summary>
	/// Index 0 is the prefab's own hp0 image; the other entries are clones that the next rebuild
	/// destroys.
	/// </summary>
	private Image[] hpBars;

	private Image[] armorBars;

	private Image[] temporaryArmorBars;

	private int numVisibleHpBars;

	private Image defaultHpBar;

	private Image defaultArmorBar;

	private RectTransform bgPlate;

	/// <summary>
	/// Holds the hp bar count of the last setup (1 in single-bar mode), not a health value, and is
	/// compared with the new count to skip rebuilding.
	/// </summary>
	private int initialHealth;

	private int initialArmor;

	/// <summary>
	/// Last values drawn by SetHealth, compared on the next call to skip redundant recoloring.
	/// </summary>
	private int renderedHealth;

	private int renderedArmor;

	private bool renderedDown;

	private int renderedMaxHealth;

	private bool showAsSingleProgressbar;

	/// <summary>
	/// Full bar width at maximum health, the base that SetHealth scales the fill from.
	/// </summary>
	private float singleBarWidth;

	public override void SetupHealthBar(int maxHealth, int maxArmor = 0, int maxMagicArmor = 0)
	{
		// The lower bound of 1 keeps at least one hp bar, so hpBars[0] always exists.
		maxHealth = Mathf.Clamp(maxHealth, 1, 999);
		maxArmor = Mathf.Clamp(maxArmor, 0, 999);
		renderedMaxHealth = maxHealth;
		// For example, 30 maximum health gives one bar with text, while 20 gives 20 separate
		// segments.
		showAsSingleProgressbar = maxHealth > 20;
		int hpBarCount = (showAsSingleProgressbar ? 1 : maxHealth);
		int armorBarCount = (showAsSingleProgressbar ? 1 : maxArmor);
		if (initialHealth == hpBarCount && initialArmor == maxArmor)
		{
			return;
		}
		initialHealth = hpBarCount;
		initialArmor = maxArmor;
		// Forces the next SetHealth to redraw, since no real armor value equals int.MinValue.
		renderedArmor = int.MinValue;
		bgPlate = Find.ComponentOnChild<RectTransform>(this, "Canvas/BG");
		defaultHpBar = Find.ComponentOnChild<Image>(this, "Canvas/Bars/hp0");
		defaultArmorBar = Find.ComponentOnChild<Image>(this, "Canvas/Bars/armor");
		healthText = Find.ComponentOnChild<TextMeshProUGUI>(this, "Canvas/HPText");
		healthText.gameObject.SetActive(value: false);
		// Destroys the clones from a previous setup but keeps the templates, which are reused
		// below.
		if (hpBars != null)
		{
			for (int i = 0; i < hpBars.Length; i++)
			{
				if (hpBars[i] != defaultHpBar)
				{
					UnityEngine.Object.Destroy(hpBars[i].gameObject);
				}
			}
		}
		if (armorBars != null)
		{
			for (int j = 0; j < armorBars.Length; j++)
			{
				if (armorBars[j] != defaultArmorBar)
				{
					UnityEngine.Object.Destroy(armorBars[j].gameObject);
				}
			}
		}
		hpBars = new Image[hpBarCount];
		armorBars = new Image[armorBarCount];
		hpBars[0] = defaultHpBar;
		if (armorBarCount > 0)
		{
			armorBars[0] = defaultArmorBar;
		}
		float barWidth = 50f;
		float barSpacing = 10f;
		// Distance between the first and last segment centers: 5 segments give 60 * 4 = 240, and
		// single-bar mode uses 20 slots, giving 1200.
		float totalWidth = (barWidth + barSpacing) * (float)(showAsSingleProgressbar ? 20 : (hpBarCount - 1));
		float halfWidth = totalWidth * 0.5f;
		Vector3 barPosition = Vector3.zero;
		RectTransform hpBarRect = defaultHpBar.GetComponent<RectTransform>();
		float barHeight = hpBarRect.sizeDelta.y;
		// In single-bar mode the bar spans 1200 + 50 = 1250, the same as 21 segments without gaps.
		hpBarRect.sizeDelta = new Vector2((!showAsSingleProgressbar) ? barWidth : (totalWidth + barWidth), barHeight);
		healthText.gameObject.SetActive(showAsSingleProgressbar);
		singleBarWidth = hpBarRect.sizeDelta.x;
		if (showAsSingleProgressbar)
		{
			defaultHpBar.transform.localPosition = Vector3.zero;
			healthText.text = renderedHealth + "/" + renderedMaxHealth;
		}
		else
		{
			for (int k = 0; k < maxHealth; k++)
			{
				if (k > 0)
				{
					hpBars[k] = UnityEngine.Object.Instantiate(defaultHpBar, defaultHpBar.transform.parent);
					hpBars[k].name = "hp" + k;
					// Every fifth segment (the 5th, 10th, ...) gets the accent color.
					if ((k + 1) % 5 == 0)
					{
						hpBars[k].color = health5Color;
					}
				}
				// Centers the row on zero: with 5 segments, k = 0..4 lands at -120, -60, 0, 60,
				// 120.
				barPosition.x = (barWidth + barSpacing) * (float)k - halfWidth;
				hpBars[k].GetComponent<RectTransform>().localPosition = barPosition;
			}
			if (maxArmor > 0)
			{
				defaultArmorBar.gameObject.SetActive(value: true);
				for (int l = 0; l < maxArmor; l++)
				{
					if (l == 0)
					{
						armorBars[0] = defaultArmorBar;
					}
					else
					{
						armorBars[l] = UnityEngine.Object.Instantiate(defaultArmorBar, defaultArmorBar.transform.parent);
						armorBars[l].name = "armor" + l;
					}
					barPosition.x = (barWidth + barSpacing) * (float)l - halfWidth;
					// Armor segments form a second row 65 units above the hp row, starting at the
					// same left position.
					barPosition.y = 65f;
					armorBars[l].GetComponent<RectTransform>().localPosition = barPosition;
				}
			}
			else
			{
				defaultArmorBar.gameObject.SetActive(value: false);
			}
		}
		Vector2 sizeDelta = bgPlate.sizeDelta;
		// The plate is the total width plus 236, so a single segment still gets a 236-wide plate
		// and 5 segments get 476.
		float bgPadding = 286f - barWidth;
		sizeDelta.x = totalWidth + bgPadding;
		bgPlate.sizeDelta = sizeDelta;
		if (uiExpandButton != null)
		{
			Vector3 localPosition = uiExpandButton.localPosition;
			// Keeps the expand button at the right end of the bar row.
			localPosition.x = halfWidth;
			uiExpandButton.localPosition = localPosition;
		}
	}

	public override void SetHealth(int health, bool isDown = false, int armor = 0, int magicArmor = 0)
	{
		// Single-bar mode redraws on every call without the change check and ignores the downed
		// and armor arguments.
		if (showAsSingleProgressbar)
		{
			renderedHealth = health;
			healthText.text = renderedHealth + "/" + renderedMaxHealth;
			RectTransform hpBarRect = defaultHpBar.GetComponent<RectTransform>();
			float barHeight = hpBarRect.sizeDelta.y;
			// Example: 15 of 30 health with a width of 1250 gives 625, and x becomes -625 + 312.5
			// = -312.5.
			float filledWidth = (float)health / (float)renderedMaxHealth * singleBarWidth;
			hpBarRect.sizeDelta = new Vector2(filledWidth, barHeight);
			Vector3 localPosition = hpBarRect.localPosition;
			localPosition.x = (0f - singleBarWidth) / 2f + filledWidth / 2f;
			hpBarRect.localPosition = localPosition;
			healthText.text = renderedHealth + "/" + renderedMaxHealth;
			return;
		}
		// Caps health at twice the segment count; any value above the segment count still lights
		// only the existing segments.
		if (health > hpBars.Length * 2)
		{
			health = hpBars.Length * 2;
		}
		if (health == renderedHealth && renderedDown == isDown && armor == renderedArmor)
		{
			return;
		}
		renderedHealth = health;
		renderedDown = isDown;
		renderedArmor = armor;
		Color fillColor = (isDown ? downedColor : healthColor);
		for (int i = 0; i < hpBars.Length; i++)
		{
			Color hpBarColor = offColor;
			if (i < health)
			{
				// Lit fifth segments keep the accent color even when the piece is downed.
				hpBarColor = (((i + 1) % 5 != 0) ? fillColor : health5Color);
			}
			hpBars[i].color = hpBarColor;
		}
		for (int j = 0; j < armorBars.Length; j++)
		{
			Color armorBarColor = offColor;
			if (j < armor)
			{
				armorBarColor = armorColor;
			}
			armorBars[j].color = armorBarColor;
		}
	}
}
