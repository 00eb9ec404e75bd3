/*
 * Records every animator bool that is set and reapplies them all in OnEnable.
 */
using System.Collections.Generic;
using UnityEngine;

public class PersistentAnimatorBools : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

    private void OnEnable()
    {
        foreach (KeyValuePair<string, bool> boolValue in bools)
        {
            animator.SetBool(boolValue.Key, boolValue.Value);
        }
    }

    public void SetBool(string name, bool value)
    {
        // Stored even when no animator is assigned, so the value can be applied on a later enable.
        bools[name] = value;
        if (animator != null)
        {
            animator.SetBool(name, value);
        }
    }
}
