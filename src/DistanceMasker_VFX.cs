/*
 * Each frame, writes the masker's world position into a vector property on every listed renderer's
 * material. Start prefixes the inspector name with an underscore to form that property name.
 */
using UnityEngine;

public class DistanceMasker_VFX : MonoBehaviour
{
    [SerializeField] private Transform masker;
    [SerializeField] private MeshRenderer[] masked;
    [SerializeField] private string Reference;

    private void Start()
    {
        Reference = "_" + Reference;
    }
    // Update is called once per frame
    void Update()
    {
        foreach (MeshRenderer ps in masked)
        {
            ps.material.SetVector(Reference, masker.position);
        }

    }
}
