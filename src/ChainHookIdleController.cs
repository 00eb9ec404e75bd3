using DG.Tweening;
using UnityEngine;

public class ChainHookIdleController : MonoBehaviour{
    [SerializeField] private float rotationSpeed;
    [SerializeField] private float adjustmentSpeed;

    public void PlayAnimation(){
        // Five linear full turns on Z, each lasting rotationSpeed seconds, then a linear turn to
        // 90 degrees over adjustmentSpeed seconds.
        this.transform.DORotate(new Vector3(0f, 0f, 360f), rotationSpeed, RotateMode.FastBeyond360)
            .SetLoops(5, LoopType.Incremental).SetEase(Ease.Linear)
            .OnComplete(() => {
                this.transform.DORotate(new Vector3(0f, 0f, 90f), adjustmentSpeed).SetEase(Ease.Linear);
            });
    }
}
