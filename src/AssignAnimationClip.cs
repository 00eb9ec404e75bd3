/*
 * Plays the serialized clip on this object's Animation component each time Space is pressed, after
 * making it the component's default clip.
 */
using UnityEngine;

public class AssignAnimationClip : MonoBehaviour
{
    [SerializeField] private AnimationClip animationClip;
    Animation anim;

    private void playAnimation ()
    {
        // The component is looked up on every press, so the object needs an Animation component
        // whenever Space is pressed.
        anim = gameObject.GetComponent<Animation>();
        anim.clip = animationClip;
        anim.Play();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            playAnimation();

        }
    }
}
