/*
 * Builds a hidden copy of a piece's body and swaps between that copy and the original renderers.
 * Initiate runs once from OnAssembled and clones every child of the wobble holder under a new
 * child object. It then switches off tagged parts, gives the copied renderers the shared ghost
 * material, looks up the attack animators on both sides, and stops the copied particle systems.
 * ShowAsGhost switches the original renderers and the copy as opposites, and remembers which
 * originals were already disabled so restoring does not turn those on. When the copy is shown, the
 * original animator's parameters and current states are copied across so the ghost takes the same
 * pose.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.BoardPiece
{
    /// <summary>
    /// Component that switches a piece between its normal renderers and a ghosted copy of them.
    /// Used for checking potential locations of pieces when they are repositioned.
    /// On Initiate, copies the children of the wobble holder into a hidden object whose renderers use the ghost material.
    /// </summary>
    public class PieceGhostController : MonoBehaviour, IBoardPieceComponent
    {
        /// <summary>
        /// Swaps a single renderer's shared material between a ghost material and whatever material
        /// it had before ghosting. Init must run before ShowAsGhost, because ShowAsGhost
        /// dereferences ghostRenderer.
        /// </summary>
        private class GhostSkinnedPart : global::Photon.Pun.MonoBehaviourPun
        {
            [SerializeField] private Material unghostedMaterial;
            [SerializeField] private Material ghostMaterial;
            [SerializeField] private bool isGhosted;
            [SerializeField] private Renderer ghostRenderer;

            private bool isDestroyed;

            public GhostSkinnedPart Init(Material ghostMaterial, Renderer renderer)
            {
                this.ghostMaterial = ghostMaterial;
                this.ghostRenderer = renderer;
                
                return this;
            }

            public void ShowAsGhost(bool ghosted)
            {
                // After OnDestroy has cleared the references, calls return here instead of
                // touching a null renderer.
                if (isDestroyed)
                {
                    return;
                }

                // A repeated call with the same value is ignored, so the saved material is never
                // overwritten by the ghost material itself.
                if (ghosted == isGhosted)
                {
                    return;
                }

                isGhosted = ghosted;
            
                if (isGhosted)
                {
                    // The material is captured on each switch into ghost mode, so a material
                    // changed between ghosting sessions is the one restored.
                    unghostedMaterial = ghostRenderer.sharedMaterial;
                }

                ghostRenderer.sharedMaterial = isGhosted ? ghostMaterial : unghostedMaterial;
            }

            private void OnDestroy()
            {
                isDestroyed = true;
                ghostRenderer = null;
                unghostedMaterial = null;
                ghostMaterial = null;
            }
        }

        private bool isGhosted;
        private GameObject originalWobbleHolderGo;
        private GameObject ghostGo;
        private Animator originalAnimator;
        private Animator ghostAnimator;

        private HashSet<Renderer> disabledOriginalRenderers = new();

        private bool isInitiated;

        /// <summary>
        /// Replaces each renderer's shared material with the registry's ghost material; a null or
        /// empty array returns early. Setting sharedMaterial creates no per-renderer material
        /// instances.
        /// </summary>
        public static void ChangeToGhostMeshes(Renderer[] renderers)
        {
            if (renderers == null)
            {
                return;
            }
            int numRenderers = renderers.Length;
            if (numRenderers == 0)
            {
                return;
            }
            Material ghostSkinnedMaterial = CommonRegistry.Instance.pieceGhostMaterial;

            for (int i = 0; i < numRenderers; i++)
            {
                renderers[i].sharedMaterial = ghostSkinnedMaterial;
            }
        }

        public void OnAssembled(BoardPieceContext context)
        {
            Initiate(context.wobbleHolder);
        }

        public void Initiate(GameObject wobbleHolder)
        {
            // Later calls, including a repeated OnAssembled, keep the first wobble holder and its
            // copy.
            if (isInitiated)
            {
                return;
            }

            originalWobbleHolderGo = wobbleHolder;
            CreateGhostRenderers();
            isInitiated = true;
        }

        private void CreateGhostRenderers()
        {
            // The copy is parented to this piece rather than to the wobble holder, and starts at
            // the wobble holder's position, rotation and local scale.
            ghostGo = new GameObject("GhostRenderers");
            ghostGo.transform.SetParent(transform);
            ghostGo.transform.position = originalWobbleHolderGo.transform.position;
            ghostGo.transform.localScale = originalWobbleHolderGo.transform.localScale;
            ghostGo.transform.rotation = originalWobbleHolderGo.transform.rotation;

            // The copy is hidden before cloning, so the cloned children sit under an inactive
            // parent and stay out of sight until ShowAsGhost(true).
            ShowGhostRenderers(false);

            int childCount = originalWobbleHolderGo.transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                GameObject child = originalWobbleHolderGo.transform.GetChild(i).gameObject;
                // Only the children are cloned, so components on the wobble holder itself are not
                // duplicated.
                Instantiate(child, ghostGo.transform);
            }
            
            // Disable the objects tagged to be hidden on the copy
            List<GameObject> disableOnGrab = new global::Boardgame.BoardPiece.PieceTags(ghostGo).GetAllTagged(BoardPieceTag.Tags.DisableOnGrabCopy);
            foreach (GameObject toDisable in disableOnGrab)
            {
                toDisable.SetActive(false);
            }
            
            ChangeToGhostMeshes(ghostGo.GetComponentsInChildren<Renderer>());

            // Either animator may be null when no AttackAnimator tag is found; ShowGhostRenderers
            // then skips the parameter copy.
            originalAnimator = new global::Boardgame.BoardPiece.PieceTags(originalWobbleHolderGo).TryGetComponentOnTaggedGameObject<Animator>(BoardPieceTag.Tags.AttackAnimator);
            ghostAnimator = new global::Boardgame.BoardPiece.PieceTags(ghostGo).TryGetComponentOnTaggedGameObject<Animator>(BoardPieceTag.Tags.AttackAnimator);

            ParticleSystem[] allParticleSystems = ghostGo.GetComponentsInChildren<ParticleSystem>();
            int count = allParticleSystems.Length;
            for (int i = 0; i < count; i++)
            {
                // Copied effects are stopped and their renderers disabled, so the ghost shows no
                // particles.
                allParticleSystems[i].Stop();
                allParticleSystems[i].GetComponent<ParticleSystemRenderer>().enabled = false;
            }
        }

        /// <summary>
        /// Copies float, int and bool parameters by name hash, then replays each layer's current
        /// state at the original's normalized time. For example, an original at 0.25 through its
        /// idle state on layer 0 makes the ghost play that state from 0.25. Here the ghost is
        /// cloned from the original, so the two animators' parameters and layers line up.
        /// </summary>
        public static void CopyAnimatorParameters(Animator animator, Animator original)
        {
            foreach (AnimatorControllerParameter parameter in original.parameters)
            {
                switch (parameter.type)
                {
                    case AnimatorControllerParameterType.Float:
                        animator.SetFloat(parameter.nameHash, original.GetFloat(parameter.nameHash));
                        break;
                    case AnimatorControllerParameterType.Int:
                        animator.SetInteger(parameter.nameHash, original.GetInteger(parameter.nameHash));
                        break;
                    case AnimatorControllerParameterType.Bool:
                        animator.SetBool(parameter.nameHash, original.GetBool(parameter.nameHash));
                        break;
                    case AnimatorControllerParameterType.Trigger:
                        continue; // no setter for triggers
                }
            }

            for (int layerIndex = 0; layerIndex < original.layerCount; layerIndex++)
            {
                AnimatorStateInfo stateInfo = original.GetCurrentAnimatorStateInfo(layerIndex);
                animator.Play(stateInfo.fullPathHash, layerIndex, stateInfo.normalizedTime);
            }
        }

        public static void CopyParticleSystemParameters(GameObject target, GameObject original)
        {
            
        }
        
        public void ShowAsGhost(bool ghosted)
        {
            // Ignoring repeats keeps disabledOriginalRenderers from being rebuilt while the
            // originals are already hidden. A rebuild at that point would record every original as
            // disabled, and none would come back on restore.
            if (isGhosted == ghosted)
            {
                return;
            }

            isGhosted = ghosted;

            // Originals and ghost are always set to opposite states.
            ShowOriginalRenderers(!isGhosted);
            ShowGhostRenderers(isGhosted);
        }

        private void ShowOriginalRenderers(bool show)
        {
            // Fetched again on each call, so renderers added under the wobble holder after
            // Initiate are included.
            Renderer[] originalRenderers = originalWobbleHolderGo.GetComponentsInChildren<Renderer>();

            // Before hiding, record which originals are already off so the restore pass leaves
            // them off. For example, with three renderers of which one is disabled, ghosting turns
            // the other two off and unghosting turns only those two back on.
            if (!show)
            {
                disabledOriginalRenderers.Clear();
                foreach (var originalRenderer in originalRenderers)
                {
                    if (!originalRenderer.enabled) { disabledOriginalRenderers.Add(originalRenderer); }
                }
            }

            foreach (var originalRenderer in originalRenderers)
            {
                if (show && disabledOriginalRenderers.Contains(originalRenderer)) { continue; }
                originalRenderer.enabled = show;
            }
        }

        private void ShowGhostRenderers(bool show)
        {
            ghostGo.SetActive(show);
            // Parameters are copied only when the ghost is being shown, and only if both animators
            // were found.
            if (show && originalAnimator != null && ghostAnimator != null)
            {
                CopyAnimatorParameters(ghostAnimator, originalAnimator);
                CopyParticleSystemParameters(ghostGo, originalWobbleHolderGo);
            }
        }
    }
}
