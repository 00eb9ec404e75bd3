/*
 * Onboarding step that holds a target position and a rotation value, with defaults of (0, 16, -28)
 * and 90.
 */
using Onboarding;
using UnityEngine;

public class OBS_TeleportPlayer : OBS_BaseClass
{
    public override string Describe()
    {
        return "Teleport player away!";
    }
    public Vector3 toPosition = new Vector3(0f, 16f, -28f);
    public float toRotation = 90;
}
