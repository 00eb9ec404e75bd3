/*
 * Every frame, passes the negated forward direction of this object to each material instance of
 * its renderer as _ObjectForwardVector.
 */
using Prototyping;
using UnityEngine;

public class BacksideTransparency : MonoBehaviour
{
    private Material[] materials;

    private void Start()
    {
        materials = GetComponent<Renderer>().materials;
    }

    void Update()
    {
        for (var i = 0; i < materials.Length; i++)
        {
            materials[i].SetVector("_ObjectForwardVector", - transform.forward);
        }
    }
}
