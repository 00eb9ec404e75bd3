/*
 * For about two seconds after start, repeatedly fills the shared mesh's vertex colors with one
 * configured color, every 0.03 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SetVertexColor : MonoBehaviour
{
    [SerializeField]
    private Color vertexColor;

    private Mesh mesh;
    private Vector3[] vertices;
    private Color[] colors;

    private IEnumerator coroutine;

    // Start is called before the first frame update
    void Start()
    {   
        // The shared mesh is the asset mesh, so the colors apply to every object that uses it.
        mesh = GetComponent<MeshFilter>().sharedMesh;
        vertices = mesh.vertices;
        colors = new Color[vertices.Length];
        coroutine = playForSeconds(2f);
        StartCoroutine(coroutine);
    }

    IEnumerator playForSeconds(float t)
    {
        float elapsed = 0.0f;
        while (elapsed <= t) {
            if (mesh != null) {
                for (int i = 0; i < vertices.Length; i++)
                {
                    colors[i] = vertexColor;
                    mesh.colors = colors;
                }
            }
            
            print(elapsed);
            
            yield return new WaitForSeconds(0.03f);
            // Elapsed counts steps of 0.03 rather than real time, so with t = 2 the loop runs
            // about 67 times.
            elapsed += 0.03f;
        }
    }

}
