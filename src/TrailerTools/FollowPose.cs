/*
 * An empty component: its Start and Update do nothing.
 */
namespace TrailerTools
{
    using Fidelity.Singleton;
    using UnityEngine;

    public class FollowPose : MonoBehaviour
    {
        private void Start()
        {

        }

        private void Update()
        {
            
        }
    }
}
