/*
 * Each frame, snaps this object's world position and rotation to a transform with a given name.
 * The search covers the descendants, inactive ones included, of the nearest AssembleBoardPiece up
 * the hierarchy.
 */
using UnityEngine;

public class InheritTransform_VFX : MonoBehaviour
{
    [SerializeField] private string InheritTransformFrom;
    private GameObject target;
    private GameObject parent;

    private void Start()
    {

        print(parent);
    }

    private void findParent()
    {
        parent = gameObject.GetComponentInParent<Boardgame.BoardPiece.AssembleBoardPiece>().gameObject;
    }
    private GameObject findTarget()
    {
        Transform[] transforms = parent.GetComponentsInChildren<Transform>(true);
        foreach (Transform transform in transforms)
        {
            if (transform.name == InheritTransformFrom)
            {
                return transform.gameObject;
            }
        }
        // Returns null when no transform bears the name. Otherwise the first match in
        // GetComponentsInChildren order wins, and that order includes the parent's own transform.
        return null;
    }
    private void setPosition()
    {

        gameObject.transform.position = target.transform.position;
        gameObject.transform.rotation = target.transform.rotation;
    }
    void Update()
    {

        findParent();

        target = findTarget();

        setPosition();
    }
}
