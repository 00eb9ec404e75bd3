/*
 * Keeps a child arrow bobbing above its starting local position and shows a text label. SetText
 * fills the label, and Hide deactivates the whole object and clears the label. Awake must find the
 * Arrow and Text children before Update or SetText can run.
 */
using UnityEngine;
using TMPro;

public class HighlightArrow : MonoBehaviour 
{
    TextMeshProUGUI textfield;
    Transform arrow;

    float bobHeight = 60;
    float bobSpeed = 4;
    float bobCounter = 0;

    Vector3 arrowStartPos;
    GameObject tileHighlight;

    void Awake () 
    {
        arrow = Fidelity.UnityMisc.Find.ComponentOnChild<Transform> (this, "Arrow");
        textfield = Fidelity.UnityMisc.Find.ComponentOnChild<TextMeshProUGUI> (this, "Text");

        tileHighlight = Fidelity.UnityMisc.Find.ChildByName(this, "TileHighlight");

        arrowStartPos = arrow.localPosition;
    }

    void Update () 
    {
        // Maps the cosine into the range 0 to 1, so the arrow moves between its start height and
        // 60 units above it.
        var offset = ((Mathf.Cos (bobCounter) * 0.5f) + 0.5f) ; 
        bobCounter +=  bobSpeed * Time.deltaTime;

        arrow.localPosition = new Vector3 (arrowStartPos.x, arrowStartPos.y + (offset * bobHeight), arrowStartPos.z);
    }

    public void SetText (string text)
    {
        textfield.text = text;
    }

    public void Hide ()
    {
        gameObject.SetActive(false);

        textfield.text = "";
    }
}
