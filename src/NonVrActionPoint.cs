/*
 * Toggles an action-point crystal, which can have an optional corruption variant.
 */
using UnityEngine;

public class NonVrActionPoint : MonoBehaviour
{
    [SerializeField]
    private GameObject crystal;

    [SerializeField]
    private GameObject corruptionCrystal;

    public void Show(bool showAP)
    {
        crystal.SetActive(showAP);
    }

    /// <summary>
    /// With a corruption crystal assigned, exactly one of the two crystals shows; without one, this
    /// behaves like Show.
    /// </summary>
    public void ShowCorruption(bool showAP)
    {
        if(corruptionCrystal != null)
        {
            corruptionCrystal.SetActive(showAP);
            crystal.SetActive(!showAP);
        }else{
            crystal.SetActive(showAP);
        }
    }
}
