using UnityEngine;

/// <summary>
/// Flies toward target and asks for a pull once farther than range from caster. After PullChain it
/// returns at returnSpeed and destroys itself within stopRange.
/// </summary>
public class ChainHookController : MonoBehaviour{
    [SerializeField] private LineRenderer chain;
    [SerializeField] private Transform hook;
    [SerializeField] private float speed;
    [SerializeField] private float returnSpeed;
    [SerializeField] private float range;
    [SerializeField] private float stopRange;

    public Transform caster;
    public Transform target;

    public System.Action pullCallback;
    public System.Action destroyCallback;

    bool hasReachedDestination;

    void Update(){
        chain.SetPosition(0, caster.position);
        chain.SetPosition(1, hook.position);

        if (hasReachedDestination){
            hook.LookAt(caster);

            // Destroy is deferred to the end of the frame, so destroyCallback and this frame's
            // Translate still run.
            if (Vector3.Distance(hook.position, caster.position) < stopRange){
                Destroy(gameObject);
                destroyCallback();
            }
        } else{
            hook.LookAt(target);
            // Fires every frame while beyond range, until PullChain is called.
            if (Vector3.Distance(hook.position, caster.position) > range) pullCallback();
        }

        hook.Translate(Vector3.forward * speed * Time.deltaTime);
    }

    public void PullChain(){
        speed = returnSpeed;
        hasReachedDestination = true;
    }
}
