/*
 * Tags a scene object with the hero board piece it previews.
 */
namespace Boardgame
{
    using UnityEngine;

    public class PreviewHeroType : MonoBehaviour
    {
        public DataKeys.BoardPieceId heroType;
    }
}
