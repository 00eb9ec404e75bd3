// Engine run-time part (the debug tools a scene holds): the objects tagged DebugTag, which the game's debug tool switch shows and hides.
using UnityEngine;
using static Player.Build;

namespace Player
{
    /// <summary>
    /// The VR lobby scene's card debug menu (CardDebugMenu, found by GameStartup in a VR development build and set up with the
    /// game context: one ClickableButton per card, which gives that card to the local hero), tagged DebugTag as the debug tools
    /// are (the trailer tools switch the card menu and the DebugTag objects together): `debugToolsVisible on|off` shows and
    /// hides it.
    /// </summary>
    public static class DebugTools
    {
        public static void VrLobby()
        {
            var go = Obj("CardDebugMenu");
            go.transform.localPosition = new Vector3(-46f, 20f, -28f);
            Add(go, "DebugTag");
            var menu = Add(go, "CardDebugMenu");
            Set(menu, "cardDebugButton", VrScenes.ClickableButton("CardDebugButton", new Vector3(2.8f, 1.5f, 0.1f)));
            Set(menu, "buttonParent", Obj("Buttons", go).transform);
        }
    }
}
