/*
 * Builds a debug grid of buttons, one per card config in the Elven set, sorted by card name.
 * Clicking a button adds that card's ability to the local player's active piece. The component
 * destroys itself in Awake when debug tools are disallowed. Setup must be called with a game
 * context to build the grid, and calls after a successful build do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame;
using DataKeys;
using Prototyping.Logging;
using TMPro;
using UnityEngine;
using static Boardgame.GameConfigType;

public class CardDebugMenu : MonoBehaviour
{
    public GameObject cardDebugButton;
    public Transform buttonParent;
    
    public int maxColumns = 10;
    public float spacing = 3;
    
    private GameContext gameContext;
    private bool isInitialized;

    private void Awake()
    {
        if (!MotherbrainGlobalVars.IsDebugToolsAllowed)
        {
            Destroy(gameObject);
            return;
        }
    }

    public void Setup(GameContext gameContext)
    {
        this.gameContext = gameContext;
        
        Initialize();
    }
    
    private void Initialize()
    {
        // Builds at most once; a null context logs an error and leaves the flag unset, so a later
        // Setup with a context can still build.
        if (isInitialized || gameContext == null)
        {
            if (gameContext == null)
            {
                Debug.LogError("It shouldn't be initialized yet!");
            }
            
            return;
        }

        var col = 0;
        var row = 0;

        // Starts as an empty value collection, so no buttons are made when debug tools are
        // disallowed.
        var cardConfigs = new Dictionary<AbilityKey, CardConfigData>.ValueCollection(new Dictionary<AbilityKey, CardConfigData>());
        if (MotherbrainGlobalVars.IsDebugToolsAllowed)
        {
            cardConfigs = gameContext.gameDataAPI.CardConfig[Elven].Values;
        }

        var cardList = cardConfigs.OrderBy(x => x.Card.ToString()).ToList();

        foreach (var card in cardList)
        {
            var button = Instantiate(cardDebugButton);
            // Any exception from a click, including a missing active piece, is logged rather than
            // propagated.
            button.GetComponent<ClickableButton>().clickCallback = () =>
            {
                try
                {
                    var activePiece = gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);
                    activePiece.TryAddAbilityToInventory(card.Card);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            };
            button.GetComponentInChildren<TextMeshPro>().text = card.Card.ToString();

            var t = button.transform;
            t.parent = buttonParent;
            // Columns step right by spacing and rows step down by 1.7. With maxColumns 10 and
            // spacing 3, the eleventh card lands at (0, -1.7) and the twelfth at (3, -1.7).
            t.localPosition = new Vector3(col * spacing, -row * 1.7f, 0);
            t.localRotation = Quaternion.identity;

            col++;
            if (col >= maxColumns)
            {
                col = 0; 
                row++;
            }
        }

        isInitialized = true;
    }
}
