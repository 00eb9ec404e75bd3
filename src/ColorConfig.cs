/*
 * Holds designer-set colors as a Unity asset and answers color lookups for effect states, number
 * popups, piece name labels, player slots and baseplates. Table lookups scan their serialized
 * arrays in order and return the first match, falling back to defaultColor when nothing matches.
 * Player lookups read the static GameHub state (GameModeSkirmish, ControlType) on every call to
 * choose between the singles arrays and the per-hero doubles arrays, so the same arguments can
 * give different colors in different modes. Gamepad variants follow the same routing but read
 * their own mapping table and color arrays.
 */
using System;
using Boardgame;
using Boardgame.BoardEntities;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/EffectColorConfig")] 
public class ColorConfig : ScriptableObject
{
    /// <summary>
    /// One color shared by several effect state types; GetColorForEffectState searches each
    /// mapping's effectTypes in array order, so a type listed in two mappings takes the earlier
    /// mapping's color.
    /// </summary>
    [Serializable]
    public struct EffectStateColorMapping
    {
        public DataKeys.EffectStateType[] effectTypes;
        public Color color;
    }

    /// <summary>
    /// Kinds of floating number; each is matched by value against numberPopupColorMappings, and a
    /// kind with no entry gets defaultColor.
    /// </summary>
    public enum NumberPopupType
    {
        Physical,
        Critical,
        Overkill,
        Miss,
        Immune,
        Heal,
        Poison,
        Gold,
        Acid,
        Fire
    }

    [Serializable]
    public struct NumberPopupColorMapping
    {
        public NumberPopupType popupType;
        public Color color;
    }

    /// <summary>
    /// GetColorForPlayerPieceName computes singles values by adding to the position of Player1
    /// (value 3), so the order of Undefined, Enemy, Ally and Player1 through Player4 must stay as
    /// is; inserting a value before Player1 shifts every player color.
    /// </summary>
    public enum PieceType
    {
        Undefined,
        Enemy,
        Ally,
        Player1,
        Player2,
        Player3,
        Player4,
        DoublesPlayer1Hero1,
        DoublesPlayer1Hero2,
        DoublesPlayer2Hero1,
        DoublesPlayer2Hero2,
    }

    [Serializable]
    public struct PieceNameColorMapping
    {
        public PieceType pieceType;
        public Color color;
    }

    /// <summary>
    /// Fallback returned by most lookups when no mapping matches or a slot or hero index is out of
    /// range.
    /// </summary>
    [SerializeField] private Color defaultColor;

    public Color DefaultColor { get { return this.defaultColor; } }

    [Header("Popup Colors")]
    [SerializeField] private Color statBonusColor;
    
    public Color StatBonusColor { get { return this.statBonusColor; } }
    
    [SerializeField] private EffectStateColorMapping[] effectColorMappings;
    [SerializeField] private NumberPopupColorMapping[] numberPopupColorMappings;
    [SerializeField] private PieceNameColorMapping[] pieceNameColorMappings;

    [SerializeField] public Color friendlyPvEColor;
    [SerializeField] public Color friendlyPvEColorOffTurn;

    [Header("Main Hero Colors")]
    [SerializeField] private Color[] singlesPlayerColors;
    [SerializeField] private Color[] singlesPlayerColorsOffTurn;

    /// <summary>
    /// Indexed by hero index 0 or 1 for doubles slot 0; this and the player-two and off-turn arrays
    /// each need at least two entries.
    /// </summary>
    [SerializeField] private Color[] doublesPlayerOneColors;
    [SerializeField] private Color[] doublesPlayerOneColorsOffTurn;

    [SerializeField] private Color[] doublesPlayerTwoColors;
    [SerializeField] private Color[] doublesPlayerTwoColorsOffTurn;

    [Header("Main Hero Baseplate Colors")]
    [SerializeField] private Color[] singlesPlayerBaseplateColors;
    [SerializeField] private Color[] singlesPlayerBaseplateColorsOffTurn;

    [SerializeField] private Color[] doublesPlayerOneBaseplateColors;
    [SerializeField] private Color[] doublesPlayerOneBaseplateColorsOffTurn;

    [SerializeField] private Color[] doublesPlayerTwoBaseplateColors;
    [SerializeField] private Color[] doublesPlayerTwoBaseplateColorsOffTurn;

    [Space]
    [Header("Gamepad device color mappings")]
    [ArrayElementTitle("pieceType")]
    [SerializeField]
    private PieceNameColorMapping[] gamepadPieceNameColorMappings;

    [SerializeField] private Color[] gamepadSinglesPlayerColors;

    [SerializeField] private Color[] gamepadDoublesPlayerOneColors;

    [SerializeField] private Color[] gamepadDoublesPlayerTwoColors;
    
    /// <summary>
    /// Exclusive upper bounds for the range checks: singles slot ids run 0-3 and doubles hero
    /// indexes 0-1.
    /// </summary>
    private const int maxSinglesPlayerSlots = 4;
    private const int maxDoublesPlayerSlots = 2;
    private const int maxDoublesPlayerPieces = 2;

    /// <summary>
    /// Scans every mapping's type list in turn, so the cost grows with the total number of listed
    /// types; no match returns defaultColor.
    /// </summary>
    public Color GetColorForEffectState(DataKeys.EffectStateType type)
    {
        for (int i = 0, count = effectColorMappings.Length; i < count; i++)
        {
            EffectStateColorMapping mapping = effectColorMappings[i];
            for (int j = 0, count2 = mapping.effectTypes.Length; j < count2; j++)
            {
                if (mapping.effectTypes[j] == type)
                    return mapping.color;
            }
        }

        return defaultColor;
    }

    /// <summary>
    /// Linear scan; the first entry with a matching type wins, so later duplicate entries are never
    /// read.
    /// </summary>
    public Color GetColorForNumberPopup(NumberPopupType type)
    {
        for (int i = 0, count = numberPopupColorMappings.Length; i < count; i++)
        {
            NumberPopupColorMapping mapping = numberPopupColorMappings[i];
            if (mapping.popupType == type)
                return mapping.color;            
        }

        return defaultColor;
    }

    /// <summary>
    /// Picks a PieceType for labels on non-player pieces, then looks it up in
    /// pieceNameColorMappings; players, and pieces that are neither creatures nor bots, become
    /// Undefined and get that entry's color or defaultColor.
    /// </summary>
    public Color GetColorForNonPlayerPieceName(Piece thisPiece)
    {
        PieceType pieceType;
        if (thisPiece.IsPlayer() || (!thisPiece.IsCreature() && !thisPiece.IsBot()))
        {
            pieceType = PieceType.Undefined;
        }
        else
        {
            // Team One maps to Ally and Two to Enemy; any team value other than None, One and Two
            // throws instead of falling back to a color.
            switch (thisPiece.UncharmedBaseTeam)
            {
                case Team.None:
                    pieceType = PieceType.Undefined;
                    break;
                case Team.One:
                    pieceType = PieceType.Ally;
                    break;
                case Team.Two:
                    pieceType = PieceType.Enemy;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        return GetColorForPieceNameFromType(pieceType);
    }

    /// <summary>
    /// Same classification as GetColorForNonPlayerPieceName, but the color comes from
    /// gamepadPieceNameColorMappings.
    /// </summary>
    public Color GetColorForNonPlayerPieceNameForGamepad(Piece thisPiece)
    {
        PieceType pieceType;
        if (thisPiece.IsPlayer() || (!thisPiece.IsCreature() && !thisPiece.IsBot()))
        {
            pieceType = PieceType.Undefined;
        }
        else
        {
            switch (thisPiece.UncharmedBaseTeam)
            {
                case Team.None:
                    pieceType = PieceType.Undefined;
                    break;
                case Team.One:
                    pieceType = PieceType.Ally;
                    break;
                case Team.Two:
                    pieceType = PieceType.Enemy;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        return GetColorForPieceNameFromTypeForGamepad(pieceType);
    }

    /// <summary>
    /// In TwoHeroes control this delegates to the doubles mapping; otherwise the slot and piece
    /// index are added to the enum position of Player1.
    /// </summary>
    public Color GetColorForPlayerPieceName(int playerSlotID, int playerPieceIndex = 0)
    {
        if(GameHub.ControlType == LevelSequence.ControlType.TwoHeroes)
        {
            return GetColorForDoublesPlayerPieceName(playerSlotID, playerPieceIndex);
        }
        else
        {
            // Both indexes must lie in 0-3, else defaultColor is returned.
            if ((playerSlotID < 0 || playerSlotID >= ColorConfig.maxSinglesPlayerSlots) || (playerPieceIndex < 0 || playerPieceIndex >= ColorConfig.maxSinglesPlayerSlots))
                return this.defaultColor;

            const int numberOfPieceTypeValuesBeforePlayer1 = 3;

            // Example: slot 2, piece 0 gives 3 + 2 + 0 = 5, which is PieceType.Player3; slot 0,
            // piece 0 gives Player1.
            return this.GetColorForPieceNameFromType((PieceType)(numberOfPieceTypeValuesBeforePlayer1 + playerSlotID + playerPieceIndex));
        }
    }

    /// <summary>
    /// Chooses one of the four Doubles values from slot 0 or 1 and hero 0 or 1; any other slot
    /// leaves Undefined, which gets the Undefined entry's color if one is configured, else
    /// defaultColor.
    /// </summary>
    public Color GetColorForDoublesPlayerPieceName(int playerSlotID, int playerPieceIndex)
    {
        if (playerPieceIndex < 0 || playerPieceIndex >= ColorConfig.maxDoublesPlayerPieces)
            return this.defaultColor;

        PieceType pieceType = ColorConfig.PieceType.Undefined;

        if (playerSlotID == 0)
        {
            if (playerPieceIndex == 0)
            {
                pieceType = ColorConfig.PieceType.DoublesPlayer1Hero1;
            }
            else
            {
                pieceType = ColorConfig.PieceType.DoublesPlayer1Hero2;
            }
        }
        else if(playerSlotID == 1)
        {
            if (playerPieceIndex == 0)
            {
                pieceType = ColorConfig.PieceType.DoublesPlayer2Hero1;
            }
            else
            {
                pieceType = ColorConfig.PieceType.DoublesPlayer2Hero2;
            }
        }

        return this.GetColorForPieceNameFromType(pieceType);
    }

    /// <summary>
    /// Shared lookup for all player and non-player name colors: the first matching entry in
    /// pieceNameColorMappings, or defaultColor when the type has none.
    /// </summary>
    public Color GetColorForPieceNameFromType(PieceType type)
    {
        for (int i = 0, count = pieceNameColorMappings.Length; i < count; i++)
        {
            PieceNameColorMapping mapping = pieceNameColorMappings[i];
            if (mapping.pieceType == type)
                return mapping.color;
        }

        return defaultColor;
    }
    
    /// <summary>
    /// Gamepad twin of GetColorForPieceNameFromType, with the same first-match and defaultColor
    /// rules over gamepadPieceNameColorMappings.
    /// </summary>
    private Color GetColorForPieceNameFromTypeForGamepad(PieceType type)
    {
        for (int i = 0, count = gamepadPieceNameColorMappings.Length; i < count; i++)
        {
            PieceNameColorMapping mapping = gamepadPieceNameColorMappings[i];
            if (mapping.pieceType == type)
                return mapping.color;
        }

        return defaultColor;
    }

    /// <summary>
    /// Lets callers tell a configured color from a fallback: with no match it returns false and
    /// sets color to white, not defaultColor.
    /// </summary>
    public bool HasColorForPieceNameFromType(PieceType type,out Color color)
    {
        color = Color.white;
        for (int i = 0, count = pieceNameColorMappings.Length; i < count; i++)
        {
            PieceNameColorMapping mapping = pieceNameColorMappings[i];

            if (mapping.pieceType == type)
            {
                color = mapping.color;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Skirmish is checked first and wins even under TwoHeroes control; there the hero index, not
    /// the slot id, picks the singles color. In TwoHeroes both indexes matter, and otherwise only
    /// the slot id is used.
    /// </summary>
    public Color GetColorForPlayerSlot(int playerSlotID, int playerPieceIndex = 0, bool offTurn = false)
    {
        if (GameHub.GameModeSkirmish)
        {
            return this.GetColorForSinglesPlayerSlot(playerPieceIndex, offTurn);
        }
        else if(GameHub.ControlType == LevelSequence.ControlType.TwoHeroes)
        {
            return GetColorForDoublesPlayerSlot(playerSlotID, playerPieceIndex, offTurn);
        }

        return this.GetColorForSinglesPlayerSlot(playerSlotID, offTurn);
    }
    
    /// <summary>
    /// Routes like GetColorForPlayerSlot but into the gamepad arrays, which have no off-turn sets.
    /// </summary>
    public Color GetColorForPlayerSlotForGamepad(int playerSlotID, int playerPieceIndex = 0, bool offTurn = false)
    {
        if (GameHub.GameModeSkirmish)
        {
            return GetColorForSinglesPlayerSlotForGamepad(playerPieceIndex);
        }
        else if(GameHub.ControlType == LevelSequence.ControlType.TwoHeroes)
        {
            return GetColorForDoublesPlayerSlotForGamepad(playerSlotID, playerPieceIndex);
        }

        return GetColorForSinglesPlayerSlotForGamepad(playerSlotID);
    }

    /// <summary>
    /// The range check keeps negative or too-large ids from indexing the arrays; offTurn switches
    /// to the off-turn array.
    /// </summary>
    public Color GetColorForSinglesPlayerSlot(int playerSlotID, bool offTurn = false)
    {
        if ((playerSlotID < 0 || playerSlotID >= ColorConfig.maxSinglesPlayerSlots))
            return this.defaultColor;

        if (offTurn == false)
            return this.singlesPlayerColors[playerSlotID];

        return this.singlesPlayerColorsOffTurn[playerSlotID];
    }
    
    /// <summary>
    /// Same 0-3 range check as the on-screen singles lookup, reading gamepadSinglesPlayerColors.
    /// </summary>
    public Color GetColorForSinglesPlayerSlotForGamepad(int playerSlotID)
    {
        if ((playerSlotID < 0 || playerSlotID >= ColorConfig.maxSinglesPlayerSlots))
            return this.defaultColor;

        return this.gamepadSinglesPlayerColors[playerSlotID];
    }

    //playerSlotID is the id for the slot the player sits in: Player 1 or Player 2
    //playerPieceIndex is the index for the hero within that player slot: Either Hero 1 or 2
    public Color GetColorForDoublesPlayerSlot(int playerSlotID, int playerPieceIndex, bool offTurn = false)
    {
        // The hero index is checked first, so a bad index returns defaultColor for any slot; slot
        // ids other than 0 and 1 fall through to defaultColor at the end.
        if (playerPieceIndex < 0 || playerPieceIndex >= ColorConfig.maxDoublesPlayerPieces)
            return this.defaultColor;

        if (playerSlotID == 0)
        {
            if (offTurn == false)
            {
                return this.doublesPlayerOneColors[playerPieceIndex];
            }
            else
            {
                return this.doublesPlayerOneColorsOffTurn[playerPieceIndex];
            }
        }
        else if (playerSlotID == 1)
        {
            if (offTurn == false)
            {
                return this.doublesPlayerTwoColors[playerPieceIndex];
            }
            else
            {
                return this.doublesPlayerTwoColorsOffTurn[playerPieceIndex];
            }
        }

        return this.defaultColor;
    }
    
    //playerSlotID is the id for the slot the player sits in: Player 1 or Player 2
    //playerPieceIndex is the index for the hero within that player slot: Either Hero 1 or 2
    public Color GetColorForDoublesPlayerSlotForGamepad(int playerSlotID, int playerPieceIndex)
    {
        // Same checks as GetColorForDoublesPlayerSlot, with no off-turn choice.
        if (playerPieceIndex < 0 || playerPieceIndex >= ColorConfig.maxDoublesPlayerPieces)
            return this.defaultColor;

        if (playerSlotID == 0)
        {
            return this.gamepadDoublesPlayerOneColors[playerPieceIndex];
        }
        else if (playerSlotID == 1)
        {
            return this.gamepadDoublesPlayerTwoColors[playerPieceIndex];
        }
        
        return this.defaultColor;
    }
    
    
    /// <summary>
    /// Same mode routing as GetColorForPlayerSlot, including skirmish using the hero index, but
    /// reading the baseplate arrays.
    /// </summary>
    public Color GetColorForPlayerSlotBaseplate(int playerSlotID, int playerPieceIndex = 0, bool offTurn = false)
    {
        if (GameHub.GameModeSkirmish)
        {
            return this.GetColorForSinglesPlayerSlotBaseplate(playerPieceIndex, offTurn);
        }
        else if(GameHub.ControlType == LevelSequence.ControlType.TwoHeroes)
        {
            return GetColorForDoublesPlayerSlotBaseplate(playerSlotID, playerPieceIndex, offTurn);
        }

        return this.GetColorForSinglesPlayerSlotBaseplate(playerSlotID, offTurn);
    }

    /// <summary>
    /// Baseplate counterpart of GetColorForSinglesPlayerSlot, with the same 0-3 range and offTurn
    /// choice.
    /// </summary>
    public Color GetColorForSinglesPlayerSlotBaseplate(int playerSlotID, bool offTurn = false)
    {
        if ((playerSlotID < 0 || playerSlotID >= ColorConfig.maxSinglesPlayerSlots))
            return this.defaultColor;

        if (offTurn == false)
            return this.singlesPlayerBaseplateColors[playerSlotID];

        return this.singlesPlayerBaseplateColorsOffTurn[playerSlotID];
    }

    //playerSlotID is the id for the slot the player sits in: Player 1 or Player 2
    //playerPieceIndex is the index for the hero within that player slot: Either Hero 1 or 2
    public Color GetColorForDoublesPlayerSlotBaseplate(int playerSlotID, int playerPieceIndex, bool offTurn = false)
    {
        // Mirrors GetColorForDoublesPlayerSlot over the baseplate arrays: hero index 0-1, slot 0
        // or 1, anything else defaultColor.
        if (playerPieceIndex < 0 || playerPieceIndex >= ColorConfig.maxDoublesPlayerPieces)
            return this.defaultColor;

        if (playerSlotID == 0)
        {
            if (offTurn == false)
            {
                return this.doublesPlayerOneBaseplateColors[playerPieceIndex];
            }
            else
            {
                return this.doublesPlayerOneBaseplateColorsOffTurn[playerPieceIndex];
            }
        }
        else if (playerSlotID == 1)
        {
            if (offTurn == false)
            {
                return this.doublesPlayerTwoBaseplateColors[playerPieceIndex];
            }
            else
            {
                return this.doublesPlayerTwoBaseplateColorsOffTurn[playerPieceIndex];
            }
        }

        return this.defaultColor;
    }
}
