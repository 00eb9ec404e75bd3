/*
 * Each frame, copies world position and rotation from the first transform named
 * InheritTransformFrom. The search runs under the nearest ancestor that has an AssembleBoardPiece.
 */
using UnityEngine;
using Boardgame.BoardPiece;

public class InheritTransform : MonoBehaviour
{
    [SerializeField]
    private string InheritTransformFrom;


    private GameObject target;

    private GameObject parent;

    // Start is called before the first frame update
    void Start()
    {
        print(parent);

    }

    private void findParent()
    {
        parent = GetComponentInParent<AssembleBoardPiece>().gameObject;
    }

    private GameObject findTarget()
    {
        // Includes inactive objects and the parent itself. Because the search repeats every frame,
        // a renamed or newly added target is picked up.
        Transform[] allChildren = parent.GetComponentsInChildren<Transform>(true);

        foreach (Transform child in allChildren)
        {

            if (child.name == InheritTransformFrom) {
                return child.gameObject;
            }


        }
        return null;
    }

    private void setPosition()
    {
        gameObject.transform.position = target.transform.position;
        gameObject.transform.rotation = target.transform.rotation;
    }

    // Update is called once per frame
    void Update()
    {
        findParent();
        target = findTarget();
        setPosition();
    }
}
