using Boardgame;
using BoardPiece = Boardgame.BoardPiece;
using Boardgame.NonVR.Ui;
using DataKeys;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one shop monster rendered by its own camera into a RenderTexture drawn in a RawImage, with
/// buy and lock buttons.
/// </summary>
public class NonVrMonsterButton : MonoBehaviour
{
    public Camera monsterCamera;
    public RawImage monsterImage;
    public RectTransform rectTransform;

    public float heightScaleAdjustment = 1.0f;
    public float minHeight = 0.5f;
    public float widthScaleAdjustment = 1.0f;
    public float minWidth = 0.5f;

    public float offset = 1;

    public NonVrCardShopLockButton lockButton;
    public NonVrButton buyButton;
    public int price;


    public GameObject enemy;
    Vector3 enemyLocalPosition;
    Vector3 enemyLocalScale;
    Quaternion enemyLocalRotation;
    Vector3 cameraLocalPosition;
    Vector3 initialEnemyPosition;
    [HideInInspector]
    public BoardPieceId enemyType;
    public PVPUnitCategory enemySize;

    RenderTexture rt;

    /// <summary>
    /// The monsterButton has a fixed size. Some retmakes are taller than others, some are wider.
    /// This function instantiates the prefab of the current enemy type and makes sure its height and width fits within the monster button, so it isn't too tall or wide.
    /// It will select which one of the wide/height makes it fit best in the container, while preserving the proportions of the original prefab.
    /// </summary>
    /// <param name="index"></param>
    public void UpdateButton(int index)
    { 
        // Destroy the old monster remake if it exist
        if (enemy) { Destroy(enemy); }

        // Obtain and instantiate prefab
        GameObject prefab = BoardPieceRegistry.Instance.GetPrefab(this.enemyType);
        // The new piece is parented to this object, so the stored local position, scale and
        // rotation apply relative to the button.
        enemy = Instantiate(prefab, this.transform);

        // Clean up the prefab to make it suitable for the menu
        Destroy(enemy.GetComponent<Collider>());
        // The preview camera is expected to render the "MiniaturePiece" layer, so every child
        // needs it.
        enemy.SetLayerRecursively(LayerMask.NameToLayer("MiniaturePiece"));

        // Acquire character height marker
        var tags = new BoardPiece.PieceTags(enemy);
        var characterHeightMarker = tags.GetCharacterHeightMarker();

        // Calculate which height is the max size of the piece
        float height = Mathf.Max(minHeight, characterHeightMarker.localPosition.y);
        float scaleHeight = heightScaleAdjustment / height;

        // Calculate which width is the max size of the piece
        var bounds = enemy.GetComponentInChildren<MeshRenderer>().localBounds.extents;
        float width = Mathf.Max(bounds.x, minWidth);
        float scaleWidth = widthScaleAdjustment / width;

        // Figure out which scale to use so the piece fits withing the button
        float scale = Mathf.Min(scaleHeight, scaleWidth);
      
        // Calculate the transform that orients the monster button correctly in the UI
        Transform enemyTransform = enemy.transform;
        // Each button's piece and camera move by index * offset along X, so previews sharing one
        // scene do not overlap.
        enemyTransform.localPosition = enemyLocalPosition + Vector3.right * (index * offset);
        enemyTransform.localScale = enemyLocalScale * scale;
        enemyTransform.localRotation = enemyLocalRotation;

        // Move the camera forward to the new piece
        monsterCamera.transform.localPosition = cameraLocalPosition + Vector3.right * (index * offset);

        // Force a show since the Show call is usually called first in data flow
        Show();
    }

    void Awake()
    {
        // Initialize render texture
        rt = RenderTexture.GetTemporary((int)rectTransform.rect.width, (int)rectTransform.rect.height, 1);
        monsterCamera.targetTexture = rt;
        monsterImage.texture = monsterCamera.targetTexture;

        // Initialize local piece/camera positions
        enemyLocalPosition = enemy.transform.localPosition;
        // The base scale is doubled here, before the fit factor in UpdateButton is applied.
        enemyLocalScale = 2f * enemy.transform.localScale;
        enemyLocalRotation = enemy.transform.localRotation;
        cameraLocalPosition = monsterCamera.transform.localPosition;
      }

    public void Show()
    {
        // Show all components in this container (also force hide in case they were in that state before)
        buyButton.gameObject.SetActive(true);
        lockButton.gameObject.SetActive(true);
        monsterImage.enabled = true;
    }

    public void Hide()
    {
        buyButton.gameObject.SetActive(false);
        lockButton.gameObject.SetActive(false);
        monsterImage.enabled = false;
    }
}
