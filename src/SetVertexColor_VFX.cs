/*
 * For about two seconds after Start, sets every vertex colour of the shared mesh to one inspector
 * colour every 0.03 s. Because the shared mesh is written, every renderer using that mesh shows
 * the change.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetVertexColor_VFX : MonoBehaviour
{
    [SerializeField] Color vertexColor;
    Mesh mesh;

    Vector3[] vertices;

    Color[] colors;

    System.Collections.IEnumerator coroutine;
    private void Start()
    {
        mesh = this.GetComponent<MeshFilter>().sharedMesh;
        vertices = mesh.vertices;

        colors = new Color[vertices.Length];
        coroutine = playForSeconds(2);
        StartCoroutine(coroutine);

        
    }

    System.Collections.IEnumerator playForSeconds(float t)
    {
        float elapsed = 0;
        while (elapsed <= t)
        {
            if (mesh != null)
            {
                for (var i = 0; i < vertices.Length; i++)
                {

                    colors[i] = vertexColor;

                    mesh.colors = colors;


                }
            }
            
            print(elapsed);
            yield return new WaitForSeconds(0.03f);
            // elapsed counts nominal waits, not real time: with t = 2 the passes run at 0, 0.03 …
            // 1.98, which is 67 passes.
            elapsed += 0.03f;
        }
    }
}
