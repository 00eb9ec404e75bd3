using UnityEngine;

namespace Boardgame.BoardPiece
{
    public class MinionVFXManager : MonoBehaviour
    {
        public Material[] levelMaterial = new Material[4];
        public GameObject level2VFX;
        public GameObject level3VFX;
        public GameObject levelBoostVFX;
        
        public MeshRenderer[] meshRenderers;


        private const float animationDelay = 0.75f;
        private const float materialSwitchDelay = 0.5f;
        
        /// <summary>
        /// Level 1 swaps the material at once; levels 2 to 4 play their effect and swap the
        /// material 0.5 s later. newLevel must be 1 to 4 to index levelMaterial.
        /// </summary>
        public void ChangeLevel(int newLevel, bool skipAnimationDelay)
        {
            // The outer delay is tied to this object, like the inner one, so the callback
            // does not run after the object is destroyed.
            LeanTween.delayedCall(gameObject, skipAnimationDelay ? 0f : animationDelay, () =>
            {
                GameObject levelVFX = newLevel switch
                {
                    2 => level2VFX,
                    3 => level3VFX,
                    4 => levelBoostVFX,
                    _ => null
                };
            
                // All level effects are hidden first so only the new level's effect is shown.
                level2VFX.SetActive(false);
                level3VFX.SetActive(false);
                levelBoostVFX.SetActive(false);

                // if this is null, it means its the lowest minion level, so there is no VFX for it
                if (levelVFX != null)
                {
                    levelVFX.SetActive(true);

                    ParticleSystem[] particles = levelVFX.GetComponentsInChildren<ParticleSystem>();
                    for (int i = 0; i < particles.Length; i++)
                    {
                        particles[i].Play();
                    }
                }
            
                // run right away if there is no VFX, otherwise delay until the VFX starts disappearing
                if (levelVFX == null)
                {
                    foreach (MeshRenderer mesh in meshRenderers)
                    {
                        Material[] materials = mesh.materials;
                        // Writing back through materials is needed because the getter returns a
                        // copy of the array.
                        materials[0]= levelMaterial[newLevel - 1];
                        mesh.materials = materials;
                    }
                }
                else
                {
                    LeanTween.delayedCall(gameObject, materialSwitchDelay, () =>
                    {
                        foreach (MeshRenderer mesh in meshRenderers)
                        {
                            Material[] materials = mesh.materials;
                            materials[0]= levelMaterial[newLevel - 1];
                            mesh.materials = materials;
                        }

                    });
                }
            });
        }
        
    }


}
