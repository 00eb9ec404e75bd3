/*
 * Applies status-effect visuals to a board piece's body renderers. Init must supply the piece's
 * internal assets before any update. AddEffect and RemoveEffect refresh a tattoo-glow value and
 * rebuild the materials only when the changed effect has a registered material, whereas
 * SyncEffects always rebuilds. A rebuild keeps each renderer's first material, appends the
 * registry's overlay materials, toggles the animator, and writes the mesh normals, vertex
 * positions and bounds extents into extra UV channels and a _bounds property.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.Ui;
using UnityEngine;
using DataKeys;
using BoardPiece = Boardgame.BoardPiece;
using Ui = Boardgame.Ui;

/// <summary>
/// Visual implementation of various status effects.
/// Most notably this includes <see cref="EffectStateType.Petrified"/>,
/// <see cref="EffectStateType.Frozen"/>, <see cref="EffectStateType.Corrupted"/> and
/// <see cref="EffectStateType.Corrupted_Rage"/>
/// </summary>
public class StatusEffectMaterialView : StatusEffectViewBase
{
    static readonly int TattooGlow = Shader.PropertyToID("_tattooGlow");
    PieceInternalAssets pieceInternalAsset;
    StatusEffectMaterialRegistry statusEffectMaterialRegistry;
    /// <summary>
    /// Both update methods share this one block, so a value set by one stays in the block when the
    /// other applies it to a renderer.
    /// </summary>
    MaterialPropertyBlock propertyBlock;
    const string EXTENT_PROPERTY = "_bounds";
    const string ANIMATION_RECEIVEHIT_KEY = "ReceiveHit";

    public StatusEffectMaterialView(StatusEffectMaterialRegistry statusEffectMaterialRegistry)
    {
        this.statusEffectMaterialRegistry = statusEffectMaterialRegistry;
        propertyBlock = new MaterialPropertyBlock();
    }

    public void Init(BoardPiece.BoardPieceContext boardPieceContext)
    {
        pieceInternalAsset = boardPieceContext.pieceInternalAssets;
    }

    public void AddEffect(StatusEffectViewModel model, VisualStatusEffectData lastAddedEffect)
    {
        // A null effect means nothing changed, so neither the glow nor the materials are touched.
        if (lastAddedEffect == null)
        {
            return;
        }

        UpdatePropertyBlock(model);

        if (statusEffectMaterialRegistry.EffectHasMaterial(lastAddedEffect.effect))
        {
            UpdateShader(model);
        }
    }

    public void RemoveEffect(StatusEffectViewModel model, VisualStatusEffectData lastRemovedEffect)
    {
        if (lastRemovedEffect == null)
        {
            return;
        }

        UpdatePropertyBlock(model);

        if (statusEffectMaterialRegistry.EffectHasMaterial(lastRemovedEffect.effect))
        {
            UpdateShader(model);
        }
    }

    public void UpdateShader(StatusEffectViewModel model)
    {
        // Pieces with no body renderers get no material or animator changes.
        if (pieceInternalAsset.bodyRenderers == null || pieceInternalAsset.bodyRenderers.Count == 0)
        {
            return;
        }
        var allVisibleEffectData = model.GetAllVisibleEffects();
        List<Material> effectMaterials = statusEffectMaterialRegistry.GetEffectMaterials(allVisibleEffectData);
        bool animationShouldPlay = statusEffectMaterialRegistry.GetAnimationsShouldPlay(allVisibleEffectData);
        Animator pieceAnimator = pieceInternalAsset.pieceAnimator;
        if (pieceAnimator != null)
        {
            // Disabling the animator holds the current pose. The ReceiveHit trigger is reset so it
            // does not fire once animation resumes.
            pieceAnimator.enabled = animationShouldPlay;
            if (!animationShouldPlay)
            {
                pieceAnimator.ResetTrigger(ANIMATION_RECEIVEHIT_KEY);
            }
        }
        foreach (Renderer renderer in pieceInternalAsset.bodyRenderers)
        {
            // Slot 0 keeps the renderer's base material and the overlays fill slots 1 to n, so two
            // effect materials give three slots. Earlier overlays are dropped because the array is
            // rebuilt from slot 0 alone.
            Material[] mats = new Material[effectMaterials.Count + 1];
            mats[0] = renderer.materials[0];
            Vector3 extent;

            for (int i = 0, l = effectMaterials.Count; i < l; i++)
            {
                mats[i + 1] = effectMaterials[i];
            }

            if (renderer is SkinnedMeshRenderer skinnedMesh)
            {
                Mesh mesh = skinnedMesh.sharedMesh;
                extent = mesh.bounds.extents;
                // Normals go to UV channel 3 and vertex positions to channel 4. An unreadable mesh
                // keeps its UVs but still gets the extent.
                if (mesh.isReadable)
                {
                    mesh.SetUVs(3, mesh.normals);
                    mesh.SetUVs(4, mesh.vertices);
                    skinnedMesh.sharedMesh = mesh;
                }
            }
            else if (renderer is MeshRenderer meshRenderer)
            {
                MeshFilter meshFilter = meshRenderer.gameObject.GetComponent<MeshFilter>();
                // meshFilter.mesh gives this renderer its own mesh instance, so the UV writes do
                // not reach the shared asset; the skinned branch, by contrast, writes into
                // sharedMesh.
                Mesh mesh = meshFilter.mesh;
                extent = mesh.bounds.extents;
                if (mesh.isReadable)
                {
                    mesh.SetUVs(3, mesh.normals);
                    mesh.SetUVs(4, mesh.vertices);
                    meshFilter.sharedMesh = mesh;
                }
            }
            else
            {
                // Renderers of any other type keep their materials unchanged.
                continue;
            }

            propertyBlock.SetVector(EXTENT_PROPERTY, extent);
            renderer.SetPropertyBlock(propertyBlock);
            renderer.materials = mats;
        }
    }
    public void UpdatePropertyBlock(StatusEffectViewModel model)
    {
        if (pieceInternalAsset.bodyRenderers != null)
        {
            foreach (Renderer renderer in pieceInternalAsset.bodyRenderers)
            {
                // The glow is 1 while MarkOfVerga is present and 0 otherwise. This runs on every
                // add or remove, whether or not the changed effect has a material.
                propertyBlock.SetFloat(TattooGlow, model.ContainsEffect(EffectStateType.MarkOfVerga) ? 1f : 0f);
                renderer.SetPropertyBlock(propertyBlock);
            }
        }
    }

    public void SyncEffects(Ui.StatusEffectViewModel model)
    {
        UpdateShader(model);
    }

    public void UpdateDuration(StatusEffectViewModel model, VisualStatusEffectData lastUpdatedEffect)
    {
    }

    public void OnStatusEffectCycleUpdated(StatusEffectViewModel model, int currentIndex)
    {
    }
}
