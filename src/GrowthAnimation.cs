/*
 * Pops an object in by tweening its scale from startSize to full size, on assembly or on Awake
 * when triggerOnAwake is set. Disassembly cancels the tween and snaps the object to full size.
 */
using UnityEngine;

public class GrowthAnimation : MonoBehaviour, AssembleDice.IAssembleDiceComponent
{
    [SerializeField] private float growthSpeed = 0.4f;
    [SerializeField] private float startSize = 0.05f;
    [SerializeField] private float startDelay = 0f;
    [SerializeField] private bool triggerOnAwake;

    private void Awake()
    {
        if (triggerOnAwake)
        {
            OnAssemble(new AssembleDice.DiceContext());
        }
    }

    public void OnAssemble(AssembleDice.DiceContext context)
    {
        transform.localScale = new Vector3(startSize, startSize, startSize);

        // growthSpeed is the tween duration in seconds, 0.4 by default.
        var scaleTween = LeanTween.scale(gameObject, Vector3.one, growthSpeed);
        if (startDelay > 0)
        {
            scaleTween.setDelay(startDelay);
        }
    }
    
    public void OnDisassemble()
    {
        LeanTween.cancel(gameObject);
        transform.localScale = Vector3.one;
    }
}
