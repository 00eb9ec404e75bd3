// Engine run-time part (the lobby scene's avatars object): the seats of the players with the heads, hands and anchors AvatarController looks up by name.
using UnityEngine;
using static Player.Build;

namespace Player
{
    public static class Avatars
    {
        /// <summary>
        /// The scene object GameStartup hands to the avatar controller: "Player0".."Player3" and "PlayerLobby", each with
        /// Tilt/Head (Gfx, collider holder, chat info), Tilt/Hands/HandLeft|HandRight (gloves, hidden hand image, move
        /// anchor, line drawing), the camera holder and the networked hand tracking; and the desktop hand placements.
        /// </summary>
        public static GameObject Rig(int seats = 4)
        {
            var root = Obj("Avatars");
            for (int i = 0; i < seats; i++) Seat(root, "Player" + i, false);
            Seat(root, "PlayerLobby", true);

            var placements = Obj("NonVrAvatarsPlacement", root);
            var setup = Add(placements, "Boardgame.NonVrAvatarsSetup");
            var slots = new GameObject[seats];
            for (int i = 0; i < seats; i++)
            {
                slots[i] = Obj("Placement" + i, placements);
                var pivot = Obj("Pivot", slots[i]);
                Obj("HandLeft", pivot);
                Obj("HandRight", pivot);
                Obj("Mask", pivot);
            }
            Set(setup, "avatarsPlacement", slots);
            return root;
        }

        static void Seat(GameObject parent, string name, bool lobby)
        {
            var root = Obj(name, parent);
            var tilt = Obj("Tilt", root);
            var head = Obj("Head", tilt);
            var mask = Add<MeshRenderer>(Obj("Mask", Obj("Gfx", head)));
            mask.sharedMaterial = Blank("Mask");
            Add<BoxCollider>(Obj("ColliderHolder", head));
            Add(head.transform.Find("ColliderHolder").gameObject, "BoundsCollision");
            Obj("CameraHolder", tilt);
            var hands = Obj("Hands", tilt);
            Hand(hands, "Left", lobby);
            Hand(hands, "Right", lobby);
            // The head's network view (the local player takes it over), the name label facing the camera.
            Add<Photon.Pun.PhotonView>(head);
            var label = Obj("RankAndName", head);
            Add(label, "FaceCamera");
            Parts(Add(label, "AvatarMaskRankAndName"), "rankAndName", "rankText", "nameText");
            if (lobby) return;
            // The skin swapper (AvatarSkinSwapper): the gloves and their gestures, and the mask.
            var skin = Add(root, "Boardgame.AvatarSkinSwapper");
            foreach (var side in new[] { "Left", "Right" })
            {
                var hand = hands.transform.Find("Hand" + side);
                Set(skin, side.ToLowerInvariant() + "Hand", hand.Find("HandVisuals/Glove" + side).gameObject);
                Set(skin, side.ToLowerInvariant() + "HandGesture", hand.gameObject);
            }
            Set(skin, "mask", mask.gameObject);
            Set(skin, "maskMeshRenderer", mask);
            Parts(Child(head, "TeamChatInfo", "AvatarTeamChatInfo"), "icon");
            Parts(Child(head, "HUDTeamChatInfo", "AvatarHUDTeamChatInfo"), "onOffText");
            Child(tilt, "NetworkedHandTracking", "NetworkedHandTracking");
        }

        public static void Hand(GameObject hands, string side, bool lobby)
        {
            var hand = Obj("Hand" + side, hands);
            // The hand (VRHandInstance): its pointer anchor, laser prefab and the grab poll under it.
            Obj("Pointer", hand);
            Child(hand, "PollTouchingObjects", "Prototyping.Internals.PollTouchingObjects");
            var vrHand = Add(hand, "VRHandInstance");
            Set(vrHand, "handedness", side);
            if (!s_Laser) s_Laser = Build.Prefab("LaserPointer", "UnityEngine.LineRenderer");
            Set(vrHand, "laserPointerPrefab", s_Laser);
            Add(hand, "HandGesture");
            Obj("WristWatch", hand);
            Obj("LineDrawing", hand);
            Obj("DebugMenuHolder", hand);
            if (lobby) { Obj("Glove" + side, hand); return; }
            Add<MeshRenderer>(Obj(side + "MaleHand", Obj(side + " Hand", hand))).sharedMaterial = Blank("Hand");
            var visuals = Obj("HandVisuals", hand);
            var anchor = Obj("MoveAnchor" + side, visuals);
            foreach (var part in new[] { "HandSphere", "MidPoint1", "MidPoint2", "Anchor" }) Obj(part, anchor);
            Add(anchor, "AnchorsWhenMoving");
            Obj("Glove" + side, visuals);
            Add<UnityEngine.UI.Image>(Obj("Image", Obj("HiddenHand", visuals)));
            Parts(Child(hand, "TeamChatInfo", "WristTeamChatInfo"), "onOffText", "icon");
            if (side != "Left") return;
            // The turn order bracelet on the left wrist (HandTurnIndicator): the name tag template, turn and hover texts.
            var turn = Add(Obj("HandTurnIndicator", hand), "HandTurnIndicator");
            Parts(turn, "nameTag", "currentPlayerName", "currentLocalizedText", "hoverPlayerName", "hoverLocalizedText", "bracelet");
            // The name tag template (NameTag): the tag, and the portrait of a player, an enemy or a friend with its frame.
            var tag = Add(((GameObject)Get(turn, "nameTag")), "NameTag");
            Parts(tag, "nameTag", "playerPortraitFrame", "enemyPortraitFrame", "friendPortraitFrame");
            foreach (var portrait in new[] { "playerPortrait", "enemyPortrait", "friendPortrait" }) Part(tag, portrait);
            Set(tag, "handTurnIndicator", turn);
            // The action points shown on the tag: three crystals and the corruption one.
            var points = new System.Collections.Generic.List<Component>();
            foreach (var name in new[] { "AP0", "AP1", "AP2", "CorruptionAP" })
            {
                var point = Add(Obj(name, tag.gameObject), ActionPoint);
                Part(point, "crystal");
                if (name == "CorruptionAP") Set(tag, "corruptionAP", point);
                else points.Add(point);
            }
            Set(tag, "APList", points);
            ((Renderer)Part(turn, "bracletRenderer", "UnityEngine.MeshRenderer")).sharedMaterial = Blank("Bracelet");
        }

        static GameObject s_Laser;
        const string ActionPoint = "Boardgame.Ui.ActionPoint3dUI";
    }
}
