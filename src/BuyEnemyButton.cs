/*
 * Shows a purchasable board piece in a shop slot. Each UpdateButton call swaps in a fresh copy of
 * the prefab registered for enemyType, without its collider and at double size, writes the current
 * cost into both price labels and refreshes the lore board with the given stats. Set cost before
 * calling UpdateButton, because both labels read it at that point.
 */
using Boardgame.PVP;
using DataKeys;
using Fidelity.Localization;
using TMPro;
using UnityEngine;

public class BuyEnemyButton : MonoBehaviour {
    [HideInInspector] public BoardPieceId enemyType;
    public PVPUnitCategory enemySize;
    public CardShopCostSign costSign;
    public MeshRenderer buttonRenderer;
    [SerializeField] MonsterInfoBoard loreBoard = null;
    public ClickableButton buyButton;
    public CardShopLockButton lockButton;
    public LocalizedText costText;
    [System.NonSerialized] public int cost = 0;
    public GameObject cantAffordSign;
    [HideInInspector] public GameObject enemy;
    [HideInInspector] public GameObject coinParticles;

    void OnDrawGizmos() {
        Gizmos.DrawWireSphere(transform.position, 0.25f);
    }

    public void UpdateButton(PVPShopViewBase.PieceStats stats) {
        // The previous copy is destroyed first so repeated updates do not pile up copies under
        // this transform.
        if(enemy) {
            Destroy(enemy);
        }
        GameObject go = BoardPieceRegistry.Instance.GetPrefab(enemyType);
        enemy = Instantiate(go, transform);
        Destroy(enemy.GetComponent<Collider>());
        enemy.transform.localPosition = Vector3.zero;
        enemy.transform.localScale = Vector3.one * 2;
        cantAffordSign.SetActive(false);
        costSign.text.text = $"<sprite=0> {cost}";
        costText.SetTemplateArgument(0, $"<sprite=0> {cost}");
        loreBoard.UpdateLoreText(stats);
    }

    public void HideLoreBoard() {
        loreBoard.Show(false);
    }
}
