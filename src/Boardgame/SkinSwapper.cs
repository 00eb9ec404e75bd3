/*
 * Replaces a piece's baseplate or hero figure at runtime with a new prefab instance. It then
 * repoints everything that referenced the old object: the BasePlateHandler, PieceInternalAssets,
 * highlight and outline. OnAssembled must run first to capture the piece, the parents and the
 * current objects. It returns early for pieces of type None, which leaves those fields unset. A
 * hero swap carries over the animator's bool parameters and its current layer-0 state, so the new
 * figure continues the same pose.
 */
using System.Collections.Generic;
using System.Linq;
using Prototyping;
using Boardgame.BoardEntities;
using Boardgame;
using TMPro;
using UnityEngine;

using Boardgame.NonVR.Effects;

namespace Boardgame {
namespace BoardPiece {
[DefaultExecutionOrder(75)]
public class SkinSwapper : MonoBehaviour, IBoardPieceComponent
{
	public Piece piece;

	public GameObject heroFigure;
	public GameObject baseplate;
	public MeshRenderer baseplateMeshRenderer;
	public Transform baseplateParent;
	public Animator animator;

	private BasePlateHandler baseplateHandler;
	public IPieceHighlight highlight;

    public void OnAssembled(BoardPieceContext context)
    {
		if(context.pieceType == DataKeys.BoardPieceId.None) {
			return;
		}

		piece = context.piece;
		baseplateParent = context.baseplateGameObject.transform.parent;
		heroFigure = context.heroSkinGameObject;
		if (heroFigure != null) {
			animator = heroFigure.GetComponent<Animator>();
		}
		
		baseplate = context.baseplateGameObject;
		baseplateHandler = piece.GameObject.GetComponent<BasePlateHandler>();
		highlight = piece.GameObject.GetComponent<IPieceHighlight>();

		if (baseplate != null) {
			baseplateMeshRenderer = baseplate.GetComponent<MeshRenderer>();
		}
	}

	/// <summary>
	/// The new baseplate goes under the same parent as the old one. The handler is pointed at the
	/// new renderer before the old object is destroyed.
	/// </summary>
	public void SwapBaseplate(GameObject newBaseplate)
	{
		var instantiatedBaseplate= Instantiate(newBaseplate, baseplateParent, false);

		baseplateHandler.basePlateMR = instantiatedBaseplate.GetComponent<MeshRenderer>();
		baseplateHandler.BaseplateChanged();

		Destroy(baseplate.gameObject);
		baseplate = instantiatedBaseplate;

		PieceInternalAssets pieceInternalAssets = piece.GetPieceInternalAssets();
        pieceInternalAssets.basePlateMR = baseplateHandler.basePlateMR;
        pieceInternalAssets.basePlateTransform = baseplateHandler.transform;
	}

	public void SwapHeroSkin(GameObject newSkin)
	{
		Transform parent = heroFigure.transform.parent;

		PieceInternalAssets pieceInternalAssets = piece.GetPieceInternalAssets();
		GameObject instantiatedNewSkin = Instantiate(newSkin, parent, false);

		// The bool values must be read before the old figure is destroyed, because its animator is
		// their only source. Only bools are copied; floats, ints and triggers are not.
		var pars = animator.parameters;
        // This is the full-path hash of the layer-0 state, so the new animator can be put into the
        // same state by Play.
        var curState = animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
		var boolParameters = new List<(string, bool)>();
		foreach(var par in pars) {
			if (par.type != AnimatorControllerParameterType.Bool) {
				continue;
			}
			boolParameters.Add((par.name, animator.GetBool(par.name)));
		}

		Destroy(heroFigure.gameObject);
		heroFigure = instantiatedNewSkin;
		animator = heroFigure.GetComponent<Animator>();

		foreach(var par in boolParameters) {
			animator.SetBool(par.Item1, par.Item2);
		}

		// attacking state
		animator.Play(curState);

		pieceInternalAssets.pieceAnimator = animator;
        pieceInternalAssets.animEventHandler = animator.gameObject.GetComponent<AnimationEventHandler>();
        
		// The new skin must carry FigureTransforms, since its head, hand and shoot points replace
		// the old ones.
		var figureTransforms = heroFigure.GetComponent<FigureTransforms>();
		pieceInternalAssets.headTransform = figureTransforms.headTransform;
		pieceInternalAssets.leftHandTransform = figureTransforms.leftHandTransform;
		pieceInternalAssets.rightHandTransform = figureTransforms.rightHandTransform;
		pieceInternalAssets.shootTransform = figureTransforms.shootTransform;

		// One renderer array feeds both the assets list and the highlight, each as its own list
		// copy.
		var renderers = heroFigure.GetComponentsInChildren<Renderer>();
		pieceInternalAssets.bodyRenderers = renderers.ToList();

		highlight.UpdateHightLightRenderers(new List<Renderer>(renderers));

        // so that the level ups for the new skin gets applied
        piece.UpdateAnimationsFromStatusEffects();

        // The outline is refreshed only on the non-VR platform, and only when the piece has a
        // BasePieceOutline.
        if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && pieceInternalAssets.gameObject.TryGetComponent<BasePieceOutline>(out BasePieceOutline pieceOutline))
        {
			pieceOutline.UpdateOutlineAfterSkinSwap();
		}
	}
}
}
}
