/*
 * A ClickableButton subclass exposing SelectLevel, which takes a level name and two flags.
 */
using Boardgame;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectButton : ClickableButton
{

public void SelectLevel(string name, bool isMe, bool isMasterClient) {
}
}
