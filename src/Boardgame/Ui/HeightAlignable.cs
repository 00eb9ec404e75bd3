using UnityEngine;

namespace Boardgame.Ui
{
    /// <summary>
    /// A view stacked above a piece by the HeightAlignmentController: its layer, height and bottom margin, shown while
    /// its object is active; SetLocalYPos moves it up to its place in the stack.
    /// </summary>
    public class HeightAlignable : MonoBehaviour, IHeightAlignable
    {
        [SerializeField] private int heightLayer;
        [SerializeField] private float height = 1f;
        [SerializeField] private float bottomMargin;

        public int HeightLayer => heightLayer;
        public float Height => height;
        public bool IsShowing => gameObject.activeSelf;
        public float BottomMargin => bottomMargin;

        public void SetLocalYPos(float yPos)
        {
            Vector3 position = transform.localPosition;
            position.y = yPos;
            transform.localPosition = position;
        }
    }
}
