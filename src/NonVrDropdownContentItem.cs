/*
 * Exposes a dropdown entry's serialized localized text as a read-only property.
 */
using Fidelity.Localization;
using UnityEngine;

public class NonVrDropdownContentItem : MonoBehaviour
{
    [SerializeField]
    private LocalizedText localizedText;

    public LocalizedText LocalizedText => localizedText;
}
