/*
 * When directional navigation lands on a Selectable that is not interactable, it passes the
 * selection on, one frame later, to the neighbour in the same direction.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class MakeUnselectableIfNotInteractable : MonoBehaviour, ISelectHandler
    {
        private Selectable selectable;
        
        public void Awake()
        {
            selectable = GetComponent<Selectable>();
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (selectable.interactable)
                return;

            // Only directional moves carry an AxisEventData, so selection made by pointer or by
            // code stays where it is.
            AxisEventData data = eventData as AxisEventData;
            if (data == null)
                return;

            StartCoroutine(SelectOnNextFrameCoroutine(data.moveDir));
        }

        private IEnumerator SelectOnNextFrameCoroutine(MoveDirection dir)
        {
            // Waiting a frame keeps the new Select call out of the EventSystem's selection that is
            // still in progress.
            yield return null;
            // Uses the selectOn targets set in the Selectable's navigation; a move direction of
            // None matches no case and selects nothing.
            switch (dir)
            {
                case MoveDirection.Left:
                    selectable.navigation.selectOnLeft.Select();
                    break;
                case MoveDirection.Right:
                    selectable.navigation.selectOnRight.Select();
                    break;
                case MoveDirection.Up:
                    selectable.navigation.selectOnUp.Select();
                    break;
                case MoveDirection.Down:
                    selectable.navigation.selectOnDown.Select();
                    break;
            }
        }
    }
}
