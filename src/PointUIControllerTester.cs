/*
 * Pushes the Inspector's maxPoints and points values to the PointUIController on this object every
 * frame, so edits made while the game runs show up at once.
 */
using Boardgame.Ui;
using Fidelity.UnityMisc;
using UnityEngine;

/// <summary>
/// Just to properly display num of dots.
/// </summary>
public class PointUIControllerTester : MonoBehaviour
{
    public int maxPoints = 3;

    public int points = 3;
    private PointUIController controller;
    private void Update()
    {
        // The controller is looked up lazily on the first Update and cached after that.
        if (controller == null)
        {
            controller = this.ComponentOnGameObject<PointUIController>(); ;
        }

        controller.SetupPoints(maxPoints);
        controller.SetCurrentPoints(points);
    }
}
