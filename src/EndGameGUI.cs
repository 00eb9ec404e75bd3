/*
 * Holds inspector references to the end-of-game buttons and to the text fields for the result,
 * experience and hero level.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EndGameGUI : MonoBehaviour {
    public ClickableButton playAgainButton;
    public ClickableButton quitButton;
    public TextMeshProUGUI endGameText;
    public TextMeshProUGUI previousExpText;
    public TextMeshProUGUI gainedExpText;
    public TextMeshProUGUI previousHeroLevelText;
    public TextMeshProUGUI newHeroLevelText;
}
