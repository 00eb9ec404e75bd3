/*
 * Sets Animator parameters on a hero figure, swaps the figure or its baseplate for a fresh prefab
 * instance under the same parent, and moves both hierarchies onto a named layer. The Animator is
 * cached lazily and re-read after a figure swap. heroFigure and baseplate must be assigned before
 * the methods using them run.
 */
using UnityEngine;

public class HeroSkinSwap : MonoBehaviour
{
    public GameObject heroFigure; // Existing hero model 
    public GameObject baseplate;
    public MeshRenderer baseplateMeshRenderer;
    private Animator _animator;

    /// <summary>
    /// Looks up the Animator only while the cache is null, so a figure without an Animator is
    /// searched again on every call.
    /// </summary>
    private void FindAnimator()
    {
        if (_animator == null)
        {
            _animator = heroFigure.GetComponent<Animator>();
        }
    }

    public void SetDownedAnimation(bool isDowned)
    {
        FindAnimator();
        if (_animator != null)
        {
            _animator.SetBool("IsDowned", isDowned);
        }
    }

    public void SetActiveAnimation(bool isActive)
    {
        FindAnimator();
        if (_animator != null)
        {
            _animator.SetBool("IsActive", isActive);
        }
    }

    public void SetPickerAnimation(bool pickable){
	    FindAnimator();
	    // Unlike the other setters, this skips the parameter when the Animator or its object is
	    // disabled.
	    if (_animator != null && _animator.isActiveAndEnabled)
        {
            _animator.SetBool("Pick", pickable);
        }
    }

    public void SetHovering(bool isHovering)
    {
        FindAnimator();
        if (_animator != null)
        {
            _animator.SetBool("Hover", isHovering);
        }
    }

    public void SetAnimationTrigger(string trigger)
    {
        FindAnimator();
        if (_animator != null)
        {
            _animator.SetTrigger(trigger);
        }
    }

    public void SwapBaseplate(GameObject newBaseplate)
    {
        Transform parentTransform = baseplate.transform.parent;
        // Passing false applies the prefab's local position, rotation and scale relative to the
        // old baseplate's parent.
        GameObject instantiatedNewBaseplate = Instantiate(newBaseplate, parentTransform, false);
        baseplateMeshRenderer = instantiatedNewBaseplate.GetComponent<MeshRenderer>();
        Destroy(baseplate.gameObject);
        baseplate = instantiatedNewBaseplate;
    }

    public void SwapHeroSkin(GameObject newSkin)
    {
        Transform parentTransform = heroFigure.transform.parent;
        GameObject instantiatedNewSkin = Instantiate(newSkin, parentTransform, false);
        Destroy(heroFigure.gameObject);
        heroFigure = instantiatedNewSkin;
        // The cached Animator belonged to the destroyed figure, so it is re-read from the new one.
        _animator = heroFigure.GetComponent<Animator>();
    }

    public void UpdateModelLayer(string layerName)
    {
        int layer = LayerMask.NameToLayer(layerName);

        // Assign new layer to the models and all their children
        SetLayerIncludingChildren(baseplate, layer);
        SetLayerIncludingChildren(heroFigure, layer);
    }
    
    private void SetLayerIncludingChildren(GameObject root, int layer)
    {
        // Passing true includes inactive children, and the result also contains the root's own
        // Transform.
        Transform[] transforms = root.GetComponentsInChildren<Transform>(true);
        for (int i = 0, len = transforms.Length; i < len; i++)
        {
            transforms[i].gameObject.layer = layer;
        }
    }
}
