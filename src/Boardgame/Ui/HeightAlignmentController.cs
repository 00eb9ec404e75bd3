using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.Ui
{
    /// <summary>
    /// Stacks views upward from a base position in order of their height layer: each showing view is
    /// placed above the ones below it plus its bottom margin; hidden views take no room.
    /// </summary>
    public class HeightAlignmentController
    {
        private readonly List<IHeightAlignable> views;
        private readonly Transform basePosition;

        public HeightAlignmentController(List<IHeightAlignable> views, Transform basePosition)
        {
            this.views = new List<IHeightAlignable>(views);
            // Stable sort, so views of one layer keep the order they were given in.
            for (int i = 1; i < this.views.Count; i++)
            {
                IHeightAlignable view = this.views[i];
                int j = i - 1;
                while (j >= 0 && this.views[j].HeightLayer > view.HeightLayer)
                {
                    this.views[j + 1] = this.views[j];
                    j--;
                }
                this.views[j + 1] = view;
            }
            this.basePosition = basePosition;
        }

        public void UpdateAlignment()
        {
            float y = basePosition.localPosition.y;
            for (int i = 0; i < views.Count; i++)
            {
                IHeightAlignable view = views[i];
                if (!view.IsShowing)
                {
                    continue;
                }
                y += view.BottomMargin;
                view.SetLocalYPos(y);
                y += view.Height;
            }
        }
    }
}
