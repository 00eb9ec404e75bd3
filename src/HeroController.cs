using DG.Tweening;
using UnityEngine;

/// <summary>
/// Chain-hook demo on key H. Hook and Pull are not called within this class; they spawn and recall
/// the thrown hook.
/// </summary>
public class HeroController : MonoBehaviour{
    public Animator animator;
    public GameObject hookObj;
    public GameObject hookIdleObj;
    public Transform initPos;
    public Transform target;

    ChainHookController hookController;
    ChainHookIdleController hookIdleController;
    bool trigger = false;

    void Start(){
        hookIdleController = hookIdleObj.GetComponent<ChainHookIdleController>();
    }

    void Update(){
        // trigger blocks repeats until OnPull clears it, so holding H starts only one attack.
        if (Input.GetKey(KeyCode.H) && trigger == false){
            TriggerAnimationAttack();
            hookIdleController.PlayAnimation();
            trigger = true;
        }
    }

    void OnDestroyChainHook(){
        hookIdleObj.transform.rotation = Quaternion.identity;
        hookIdleObj.SetActive(true);
    }

    void OnPull(){
        TriggerAnimationPull();
        trigger = false;
    }

    void TriggerAnimationAttack(){
        // Clearing the other trigger stops a stale one from firing after this state.
        animator.ResetTrigger("Pull");
        animator.SetTrigger("Attack");
    }

    void TriggerAnimationPull(){
        animator.ResetTrigger("Attack");
        animator.SetTrigger("Pull");
    }

    void Hook(){
        hookController = Instantiate(hookObj, initPos.position, initPos.rotation).GetComponent<ChainHookController>();
        hookController.caster = initPos;
        hookController.target = target;
        hookController.pullCallback = OnPull;
        hookController.destroyCallback = OnDestroyChainHook;
        // The idle hook is hidden while the thrown one is out. OnDestroyChainHook shows it again
        // with its rotation reset.
        hookIdleObj.SetActive(false);
    }

    void Pull(){
        // Hook must have run first, or hookController is null.
        hookController.PullChain();
    }
}
