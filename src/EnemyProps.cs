using System;
using UnityEngine;

/// <summary>
/// Shows one board piece model on the first anchor labelled FLOOR, turned to face the host. Only
/// one such prop exists at a time.
/// </summary>
public class EnemyProps : MonoBehaviour
{
    public float propScale = 1;
    
    private PhysicalSpaceAligner physicalSpaceAligner;
    private ARAbstractionManager arAbstractionManager;
    private GameObject currentEnemyProp;
    private DataKeys.BoardPieceId currentBoardPieceId;

    public void Init(ARAbstractionManager arAbstractionManager)
    {
        currentBoardPieceId = DataKeys.BoardPieceId.None;
        this.arAbstractionManager = arAbstractionManager;
        physicalSpaceAligner = arAbstractionManager.GetPhysicalSpaceAligner();
    }

    public void ChangeCreatureProp(DataKeys.BoardPieceId boardPieceId, Transform playerTransform)
    {
        // Repeating the same id returns early, so a new playerTransform does not re-face an
        // existing prop.
        if (currentBoardPieceId == boardPieceId) 
            return;

        // The old prop is removed even when no floor anchor is found below.
        if (currentEnemyProp != null)
            Destroy(currentEnemyProp);

        var rgAnchors = physicalSpaceAligner.GetRGAnchorsList();
        Transform floorTransform = null;

        for (int i = 0, count = rgAnchors.Count; i < count; i++)
        {
            var rgAnchor = rgAnchors[i];
            var anchorTransform = rgAnchor.contentSpaceAnchor.transform;
            if (!rgAnchor.labels.Contains("FLOOR")) continue;
            floorTransform = anchorTransform;
            break;
        }

        if (floorTransform == null) return;

        var piecePrefab = BoardPieceRegistry.Instance.GetPrefab(boardPieceId);
        currentEnemyProp = Instantiate(piecePrefab, floorTransform);
        currentBoardPieceId = boardPieceId;

        var t = currentEnemyProp.transform;
        t.Rotate(new Vector3(90, 0, 0), Space.Self);
        // Applied in the floor anchor's local space, so it multiplies with the anchor's own scale.
        t.localScale = Vector3.one * propScale;

        // From host's left
        _ = playerTransform.forward * 0.5f - playerTransform.right * 1.5f;
        t.localPosition = Vector3.zero;

        // Look at host
        var position = playerTransform.position;
        // Uses the prop's own height so it turns only around the vertical axis.
        var lookPosition = new Vector3(position.x, t.position.y, position.z);
        currentEnemyProp.transform.LookAt(lookPosition, Vector3.up);
    }
}
