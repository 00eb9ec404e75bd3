// Engine run-time part (the lounge's arcade and photo camera): the arcade's place and the photo camera's upload panel of the
// hobby shop scene.
using System;
using UnityEngine;
using static Player.Build;

namespace Player
{
    public static class LoungeArcade
    {
        /// <summary>
        /// The arcade's place in the shop (made up): the cabinet 3 m to the left and 2 m ahead of the spawn, its joystick and
        /// buttons on it, the place the player is put to play half a metre in front of it (clear of the shop's doors).
        /// </summary>
        public static void Arcade(Component shopData)
        {
            var at = new Vector3(-3f, 0f, 2f);
            ((Component)Get(shopData, "hauntletGameData")).transform.position = at;
            var joystick = (Component)Get(shopData, "retroBoxJoystickData");
            joystick.transform.position = at;
            ((Transform)Get(joystick, "playPosition")).position = at + new Vector3(0f, 0f, -0.5f);
        }

        /// <summary>
        /// The photo camera's upload panel (UploadPictureUIData), one per camera: the picture's frame (a renderer), the
        /// preview with its question and the Yes and No buttons, the uploading page with its spinning wheel, the uploaded page
        /// with its Return button. Made up: the buttons' names (`YesButton`, `NoButton`, `ReturnButton`), the text keys
        /// (`Parea/Photo/...`) and the channel names (the Discord upload's `lounge-photos`).
        /// </summary>
        public static void UploadPanels(Component shopData, GameObject owner)
        {
            var cameras = (Array)Get(shopData, "photoCameraData");
            var panels = Array.CreateInstance(Type("Bowser.GameIntegration.UploadPictureUIData"), cameras.Length);
            for (int i = 0; i < cameras.Length; i++)
            {
                var panel = Obj("UploadPictureUI" + i, owner, false);
                var data = Add(panel, "Bowser.GameIntegration.UploadPictureUIData");
                var picture = Obj("localPictureRoot", panel, false);
                Add<MeshRenderer>(picture).material = Blank("LocalPicture");
                var remote = Obj("remotePictureRoot", panel, false);
                Add<MeshRenderer>(remote).material = Blank("RemotePicture");
                Set(data, "localPictureRoot", picture);
                Set(data, "remotePictureRoot", remote);
                var preview = Obj("previewUI", panel, false);
                var loading = Obj("loadingUI", panel, false);
                var uploaded = Obj("uploadedUI", panel, false);
                Set(data, "previewUI", preview);
                Set(data, "loadingUI", loading);
                Set(data, "uploadedUI", uploaded);
                Set(data, "uploadText", Obj("uploadText", preview));
                Set(data, "uploadFailedText", Obj("uploadFailedText", preview, false));
                Set(data, "spinningWheel", Add<SpriteRenderer>(Obj("spinningWheel", loading)));
                Set(data, "spinningWheelSpeed", 180f);
                Set(data, "channelName", "lounge-photos");
                Set(data, "devChannelName", "lounge-photos-dev");
                Set(data, "localPosition", new Vector3(0f, 0.15f, 0f));
                var buttonType = Type("Bowser.GameIntegration.CameraUIButtonData+ButtonType");
                var buttons = Array.CreateInstance(Type("Bowser.GameIntegration.CameraUIButtonData"), 3);
                buttons.SetValue(UiButton("YesButton", preview, Enum.Parse(buttonType, "Yes"), 0), 0);
                buttons.SetValue(UiButton("NoButton", preview, Enum.Parse(buttonType, "No"), 1), 1);
                buttons.SetValue(UiButton("ReturnButton", uploaded, Enum.Parse(buttonType, "Return"), 0), 2);
                Set(data, "buttons", buttons);
                var roots = Array.CreateInstance(Type("Bowser.GameIntegration.CameraUIRootsData"), 3);
                roots.SetValue(Root(preview, true, "Parea/Photo/Upload"), 0);
                roots.SetValue(Root(loading, true, "Parea/Photo/Uploading"), 1);
                roots.SetValue(Root(uploaded, false, "Parea/Photo/Uploaded"), 2);
                Set(data, "cameraUIRoots", roots);
                panels.SetValue(data, i);
            }
            Set(shopData, "uploadPictureUIData", panels);
            Set(Get(shopData, "discordData"), "channelName", "lounge-photos");
        }

        /// <summary>A world button of the panel: a small box the laser hits, side by side under its page.</summary>
        static object UiButton(string name, GameObject page, object type, int place)
        {
            var go = Obj(name, page, false);
            var selectable = Add<global::Bowser.Interaction.Selectable3D>(go);
            Add<BoxCollider>(go).size = Vector3.one * 0.05f;
            go.transform.localPosition = new Vector3(-0.05f + 0.1f * place, -0.1f, 0f);
            Lounge.Deep(selectable, go, 1);
            go.SetActive(true);
            var button = Activator.CreateInstance(Type("Bowser.GameIntegration.CameraUIButtonData"));
            Set(button, "buttonType", type);
            Set(button, "button", selectable);
            return button;
        }

        /// <summary>A page of the panel: its text, with the channel's name where its text has "{0}".</summary>
        static object Root(GameObject page, bool showPicture, string textKey)
        {
            var root = Activator.CreateInstance(Type("Bowser.GameIntegration.CameraUIRootsData"));
            Set(root, "ui", page);
            Set(root, "showPicture", showPicture);
            Set(root, "includeChannel", true);
            Set(root, "textToChange", Add<TMPro.TextMeshPro>(Obj("text", page)));
            Set(root, "stringID", textKey);
            return root;
        }
    }
}
