/*
 * Caches every BoardPieceTag under a piece once, including inactive children, and answers all tag
 * lookups by scanning that array. Tags added after construction are never seen.
 */
using System.Collections.Generic;
using Boardgame.Data;
using Fidelity.UnityMisc;
using UnityEngine;

namespace Boardgame.BoardPiece
{
    public class PieceTags
    {
        // Improves performance of find a bit
        // Otherwise it will search the entire gameobject for every component all the time multiple times
        
        BoardPieceTag[] tags;

        GameObject pieceGameObject;

        public PieceTags(GameObject pieceGameObject)
        {
            this.pieceGameObject = pieceGameObject;
            // The true argument includes inactive children in the cache.
            tags = pieceGameObject.GetComponentsInChildren<BoardPieceTag>(true);
        }

        /// <summary>
        /// Returns the first match in hierarchy order, or null when no tag matches.
        /// </summary>
        public GameObject GetTagged(BoardPieceTag.Tags tag)
        {
            for(int i = 0; i < tags.Length; i++)
            {
                if(tags[i].tag == tag)
                {
                    return tags[i].gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Throws instead of returning null, naming the piece in the message.
        /// </summary>
        public Transform GetCharacterHeightMarker()
        {
            GameObject go = GetTagged(BoardPieceTag.Tags.CharacterHeightMarker);
            if (go == null)
            {
                throw new System.Exception("GameObject " + pieceGameObject.name + " missing CharacterHeightMarker");
            }

            return go.transform;
        }

        /// <summary>
        /// Returns every match; the list is empty when none match.
        /// </summary>
        public List<GameObject> GetAllTagged(BoardPieceTag.Tags tag)
        {
            List<GameObject> list = new List<GameObject>();
            for (int i = 0; i < tags.Length; i++)
            {
                if (tags[i].tag == tag)
                {
                    list.Add(tags[i].gameObject);
                }
            }
            return list;
        }

        /// <summary>
        /// Checks only the first tagged object; returns null when the tag or the component is
        /// missing.
        /// </summary>
        public T TryGetComponentOnTaggedGameObject<T>(BoardPieceTag.Tags tag) where T:Component
        {
            GameObject go = GetTagged(tag);
            if(go != null)
            {
                T comp = Find.ComponentOrNull<T>(go);
                if(comp != null)
                {
                    return comp;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Returns one entry per tagged object, in tag order.
        /// </summary>
        public List<T> TryGetComponentsOnTaggedGameObject<T>(BoardPieceTag.Tags tag) where T : Component
        {
            List<GameObject> tagged = GetAllTagged(tag);
            List<T> childComponents = new List<T>();
            for(int i = 0; i < tagged.Count; i++)
            {
                childComponents.Add(Find.ComponentOnGameObject<T>(this, tagged[i]));
            }
            return childComponents;
        }
    }
}
