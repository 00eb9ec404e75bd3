/*
 * Starts the card shop alone for debugging. It spawns both registries, points the card art atlas
 * at the registry prefab's quad and initialises it, waits one frame, and only then spawns the shop
 * prefab.
 */
using System.Collections;
using Boardgame.BoardEntities;
using static Boardgame.BoardEntities.Inventory;
using Boardgame.Cards;
using UnityEngine;

public class CardShopDebugScene : MonoBehaviour {
    public GameObject cardShopPrefab;
    public GameObject prefabRegistry;
    public GameObject abilityRegistry;

    private IEnumerator Start() {
        Instantiate(prefabRegistry);
        Instantiate(abilityRegistry);
        CardArtSpriteAtlas.cardArtQuad = prefabRegistry.GetComponent<CommonRegistry>().cardArtQuad;
        CardArtSpriteAtlas.Init();
        yield return null;
        Instantiate(cardShopPrefab);
    }
}
