/*
 * In Awake, spawns a card prefab under this object at a fixed local pose and twice its scale.
 * ShowCard activates it with the given ability as a chest card, and HideCard deactivates it.
 */
using Boardgame;
using static Boardgame.BoardEntities.Inventory;
using Boardgame.Cards;
using DataKeys;
using TMPro;
using UnityEngine;

public class WinScreenUnlockInspector : MonoBehaviour
{
	public TextMeshPro unlockTitleText;

	public TextMeshPro unlockDescriptionText;

	public GameObject unlockBanner;

	public Sprite unlockIcon;

	public Card card;

	private GameObject cardGo;

	private void Awake()
	{
		cardGo = Object.Instantiate(CommonRegistry.Instance.cardPrefab);
		// Setting the parent keeps the world pose, so the local rotation, scale and position are
		// assigned afterwards.
		cardGo.transform.parent = base.transform;
		cardGo.transform.localRotation = Quaternion.identity;
		cardGo.transform.localScale = new Vector3(2f, 2f, 2f);
		cardGo.transform.localPosition = new Vector3(-0.01387328f, 0f, -0.273f);
		card = Card.BuildButtonCard(cardGo, delegate
		{
		});
	}

	public void ShowCard(AbilityKey ability)
	{
		cardGo.SetActive(value: true);
		card.SetAbility(new Item
		{
			abilityKey = ability
		}, CardCategory.ChestCard, null);
	}

	public void HideCard()
	{
		cardGo.SetActive(value: false);
	}
}
