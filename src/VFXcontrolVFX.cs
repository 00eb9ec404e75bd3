/*
 * A keyboard test harness for death effects. Space plays every handler in the array, each after
 * its own random delay, and keys 1 to 5 immediately play the five single handlers.
 */
using UnityEngine;

public class VFXcontrolVFX : MonoBehaviour
{

    #region arrays
    public DeathEffectHandlerVFX[] DeathEffectsHandlers;
    #endregion
    #region singles
    public DeathEffectHandlerVFX one;
    public DeathEffectHandlerVFX two;
    public DeathEffectHandlerVFX three;
    public DeathEffectHandlerVFX four;
    public DeathEffectHandlerVFX five;
    #endregion

    public float randomDelay = 0.5f;

    /// <summary>
    /// The delay is uniform in [0, randomDelay] seconds; with 0.5, the handlers fire scattered over
    /// half a second instead of all on one frame.
    /// </summary>
    System.Collections.IEnumerator Delay(DeathEffectHandlerVFX vfx)
    {

        yield return new WaitForSeconds(Random.Range(0f,randomDelay));
        vfx.PlayVFX();
    }
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space)) //Testline can be ignored 
        {
            foreach (DeathEffectHandlerVFX vfx in DeathEffectsHandlers)
            {

                StartCoroutine(Delay(vfx));
            }
        }
        #region inputs
        // These checks run every frame regardless of the Space branch, so one frame can trigger
        // both.
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            one.PlayVFX();
        }

        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            two.PlayVFX();
        }

        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            three.PlayVFX();
        }

        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            four.PlayVFX();
        }

        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            five.PlayVFX();
        }
        #endregion
    }

}
