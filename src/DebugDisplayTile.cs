/*
 * Labels a grabbable object with the board tile coordinates under it and updates the text while
 * the object is dragged. It subscribes to the grab-move event in Awake and unsubscribes in
 * OnDestroy.
 */
using Boardgame;
using Boardgame.Data;
using Fidelity.UnityMisc;
using UnityEngine;
using Prototyping;
using TMPro;

public class DebugDisplayTile : MonoBehaviour
{
    private Grabbable grabbable;
    private BoardModel boardModel;

    private TextMeshProUGUI tf;
    private IntPoint2D lastCoord;

    private void Awake()
    {
        grabbable = Find.ComponentOnGameObject<Grabbable>(this);
        grabbable.OnGrabMove += OnGrabMoved;
        tf = Find.ComponentOnChild<TextMeshProUGUI>(this, "Canvas/Text");
    }

    private void OnDestroy()
    {
        grabbable.OnGrabMove -= OnGrabMoved;
    }

    private void OnGrabMoved(Grabbable who, HandId handid, Vector3 pos, Quaternion rot, ref bool movehandled)
    {
        // Nothing is shown until SetBoardModel has supplied a board.
        if (boardModel == null)
            return;

        IntPoint2D current = boardModel.GetTileCoordinatesAtLocalPos(transform.localPosition);

        // The text is rewritten only when the tile changes, not on every move event.
        if (!lastCoord.Equals(current))
        {
            lastCoord = current;
            tf.text = $"x:{current.x}, y:{current.y}";
        }
    }

    public void SetBoardModel(BoardModel boardModel)
    {
        this.boardModel = boardModel;
    }
}
