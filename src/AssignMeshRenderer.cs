/*
 * At start, makes this object's particle system emit from the surface of a skinned mesh found in
 * the scene, then starts playback.
 */
using UnityEngine;
using UnityEngine.Rendering;
public class AssignMeshRenderer : MonoBehaviour
{
    GameObject _hero;
    ParticleSystem _ps;
    SkinnedMeshRenderer _heroSkin;

    
    void Start()
    {

        _ps = GetComponent<ParticleSystem>();
        // FindObjectOfType returns the first active SkinnedMeshRenderer it finds, so the mesh
        // chosen is not controlled when the scene holds several.
        _heroSkin = FindObjectOfType<SkinnedMeshRenderer>();
        print(_heroSkin);
        var shapeModule = _ps.shape;


        shapeModule.enabled = true;
        shapeModule.shapeType = ParticleSystemShapeType.SkinnedMeshRenderer;
        shapeModule.skinnedMeshRenderer = _heroSkin;

        _ps.Play();

    }

    // Update is called once per frame
    void Update()
    {

    }
}
