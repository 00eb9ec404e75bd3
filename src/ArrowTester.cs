/*
 * Redraws one arrow between two transforms every frame with the chosen type and height; pressing B
 * reapplies the arrow's point count.
 */
using Boardgame;
using System.Linq;
using UnityEngine;

public class ArrowTester : MonoBehaviour
{
    public Arrow arrow;
    public Transform from;
    public Transform to;
    public Arrow.Type type;
    public float height = 1;

    void Start()
    {
        
    }

    void Update()
    {
        arrow.Show(from.position, to.position, type, height);

        if (Input.GetKeyDown(KeyCode.B))
        {
            arrow.Rebuild();
        }
    }
}
