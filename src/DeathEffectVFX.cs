/*
 * Dissolves an enemy on death. It swaps in death materials on the enemy and base plate, masks both
 * by the plate's position, and animates erosion and colour parameters on each from inspector
 * curves. Separately, it plays particle systems that spawn from the enemy mesh after
 * particleDelay, optionally triggering a wobble animation first.
 */
using System.Collections;
using UnityEngine;

public class DeathEffectVFX : MonoBehaviour
{
    public MeshRenderer enemyMesh;
    public MeshRenderer enemyBasePlateMesh;
    public Material enemyDeathMaterial;
    public Material enemyBasePlateMaterial;
    public Animator wobbleAnimator;

    #region SerializeFields
    [SerializeField] private ParticleSystem[] particleSystems;
    [SerializeField] private AnimationCurve deathErosion;
    [SerializeField] private AnimationCurve blackness;

    public float particleDelay = 0.3f;
    [SerializeField] private float animSpeed = 0.33f;
    [SerializeField] private bool topple;
    #endregion

    #region strings
    [SerializeField] private string deathErosionRef = "_ErosionDriver";
    [SerializeField] private string blacknessRef = "_ColorInfluence";
    private string distanceMask = "_DistanceMask";
    #endregion
    /// <summary>
    /// Reshapes every listed particle system to spawn from the enemy's MeshRenderer surface, so
    /// bursts take the enemy's form.
    /// </summary>
    private void GiveParticleMeshShape()
    {
        foreach (ParticleSystem ps in particleSystems)
        {
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.MeshRenderer;
            shape.meshRenderer = enemyMesh;
        }
    }
    private IEnumerator PlayParticles()
    {
        yield return new WaitForSeconds(particleDelay);
        foreach (ParticleSystem ps in particleSystems)
        {
            ps.Play();
        }
    }
    private void GiveMaterials()
    {
        enemyMesh.material = enemyDeathMaterial;
        enemyBasePlateMesh.material = enemyBasePlateMaterial;
    }

    private void SetDistanceMask()
    {
        enemyMesh.material.SetVector(distanceMask, enemyBasePlateMesh.transform.position);
        enemyBasePlateMesh.material.SetVector(distanceMask, enemyBasePlateMesh.transform.position);
    }
    /// <summary>
    /// Samples the curve from t = 0 to 1 in steps of 0.03 * animSpeed, one step every 0.03 s, so a
    /// run lasts about 1 / animSpeed seconds; at 0.33 that is about 101 steps, or 3 s. If animSpeed
    /// is 0, t never advances and the loop does not end.
    /// </summary>
    private IEnumerator AnimateMaterials(Material mat, string matParam, AnimationCurve curve)
    {
        float t = 0;
        while (t <= 1)
        {
            mat.SetFloat(matParam, curve.Evaluate(t));
            yield return new WaitForSeconds(0.03f);
            t += 0.03f * animSpeed;
        }
    }

    private void AnimateTopple()
    {
        wobbleAnimator.SetTrigger("DeathWobble");
    }
    /// <summary>
    /// GiveMaterials must run before SetDistanceMask and the four AnimateMaterials calls, because
    /// those read enemyMesh.material and enemyBasePlateMesh.material and only act on the death
    /// materials once they are assigned.
    /// </summary>
    public void PlayVFX()
    {
        if (topple) AnimateTopple();
        GiveParticleMeshShape();
        StartCoroutine(PlayParticles());
        GiveMaterials();
        SetDistanceMask();
        StartCoroutine(AnimateMaterials(enemyMesh.material, deathErosionRef, deathErosion));
        StartCoroutine(AnimateMaterials(enemyMesh.material, blacknessRef, blackness));
        StartCoroutine(AnimateMaterials(enemyBasePlateMesh.material, deathErosionRef, deathErosion));
        StartCoroutine(AnimateMaterials(enemyBasePlateMesh.material, blacknessRef, blackness));
    }

}
