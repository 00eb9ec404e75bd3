using UnityEngine;
using DataKeys;

public class StaticBoardPiece : MonoBehaviour
{
    [SerializeField]
    private BoardPieceId pieceId;

    public BoardPieceId PieceID => pieceId;

    public int StaticBoardpieceHash => GetHash(gameObject, pieceId);

    /// <summary>
    /// Example: local position (3.5, 0, 7.2) with id 5 gives x = 43 and z = 47, so the hash is 43 +
    /// 47000 + 5000000 = 5047043. x and z must stay within 0 to 999 to avoid collisions, which
    /// means a local position of about -39.8 to 959.
    /// </summary>
    public static int GetHash(GameObject go, BoardPieceId id)
    {
        Vector3 localPos = go.transform.localPosition;

        // floor kind of seems like the best option here.
        // we don't want to rely on small precision differences between clients
        // (rounding will get us 'close', but we still aren't relying on that)
        int x = Mathf.FloorToInt(localPos.x + 40.0f - 0.200f);
        int z = Mathf.FloorToInt(localPos.z + 40.0f - 0.200f);
        int idValue = (int)id;
        return x + (z * 1000) + (idValue * 1000000);
    }
}
