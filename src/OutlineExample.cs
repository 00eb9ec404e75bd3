/*
 * Toggles a blurred outline on a RawImage while the pointer is over it. Entering sets _ShowOutline
 * to 1 and asks the RenderTexBlurOutline for a blurred texture; leaving sets it to 0 and has the
 * plain image copied instead.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OutlineExample : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {


	
	public RenderTexBlurOutline outline;
	
	private Material _mat;
	private static readonly int showOutlineID = Shader.PropertyToID("_ShowOutline");
	private static readonly int mainTexID = Shader.PropertyToID("_MainTex");

	
	void Start () {
		_mat = GetComponent<RawImage> ().material;
		// Needs the outline's Awake to have created _srcTexture already.
		_mat.SetTexture (mainTexID, outline._srcTexture);
	}
	
	
	private void OnMouseOver() {
		_mat.SetFloat(showOutlineID, 1f);
		outline.GetOutlinedRenderTexture();
	}

	private void OnMouseExit() {
		_mat.SetFloat(showOutlineID, 0f);
		outline.GetRenderTexture();
	}

	public void OnPointerEnter (PointerEventData eventData)
	{
		OnMouseOver ();
	}

	public void OnPointerExit (PointerEventData eventData)
	{
		OnMouseExit ();
	}
}
