/*
 * Shows the HUD's child objects only while the camera is in front of the HUD, and keeps the name
 * view above the stats view. Initialize caches the children and must run first; until then Update
 * does nothing. Each frame, the direction to the camera is compared with the HUD's forward vector,
 * and Show or Hide toggles the children only when the state changes. While the HUD is showing, a
 * stats view that needs rescaling is rescaled, and the name view is moved again.
 */
using Prototyping;
using TMPro;
using UnityEngine;

namespace Boardgame.Ui
{
    /// <summary>
    /// Hides the HUD when the player isn't looking at it
    /// </summary>
    public class GrabbedPieceHudController : MonoBehaviour
    {
        Camera cam;
        Vector3 cameraDirection;
        bool isInitialized;
        bool isShowing;

        GameObject[] children;
        PieceStatsView pieceStatsView;
        GameObject nameViewGo;

        int childCount;

        public void Initialize(PieceStatsView pieceStatsView, GameObject nameViewGo)
        {
            this.pieceStatsView = pieceStatsView;
            this.nameViewGo = nameViewGo;

            // Places the name view at the stats view's height marker; this is skipped when no name
            // view was given.
            MoveNameViewAbovePieceStatsView();

            childCount = transform.childCount;
            
            if (childCount == 0)
            {
                // Initializing in this fashion will result in an empty list, leading to all functions being skipped
                children = new GameObject[0];
                isInitialized = true;
                return;
            }
            
            children = new GameObject[childCount];

            for (int i = 0; i < childCount; i++)
            {
                children[i] = transform.GetChild(i).gameObject;
            }

            isInitialized = true;
            Show(); // Not waiting for 1 frame, this object is readily initialized

        }

        void Update()
        {
            if (!isInitialized)
                return;

            // Get camera if we don't have one, or do nothing
            if (cam == null)
            {
                // Until a camera is available, visibility is left unchanged, and the lookup is
                // retried every frame.
                cam = RG.ActiveCamera;
            }

            // Calculate view direction
            if (cam != null)
            {
                cameraDirection = (cam.transform.position - transform.position).normalized;

                // Fix show / hide state
                if (Vector3.Dot(cameraDirection, transform.forward) < 0.6f)
                {
                    Hide();
                }
                else
                {
                    Show();
                }
            }

            // Once the stats background is rescaled, the name view is placed again at its height
            // marker.
            if (isShowing && pieceStatsView.NeedsRescaling())
            {
                pieceStatsView.RescaleBackground();
                MoveNameViewAbovePieceStatsView();
            }
        }

        /// <summary>
        /// Show and Hide return early when the HUD is already in the requested state, so the
        /// children are toggled only on a change.
        /// </summary>
        void Show()
        {
            if (isShowing)
                return;

            ToggleVisibility(true);
        }

        void Hide()
        {
            if (!isShowing)
                return;

            ToggleVisibility(false);
        }

        private void ToggleVisibility(bool show)
        {
            for (var i = 0; i < childCount; i++)
            {
                children[i].SetActive(show);
            }

            isShowing = show;
        }

        private void MoveNameViewAbovePieceStatsView()
        {
            if (nameViewGo != null)
            {
                nameViewGo.transform.position = pieceStatsView.GetHeightMarkerPos();
            }
        }
    }
}
