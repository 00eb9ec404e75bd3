/*
 * Holds one string key per input family and picks the one matching a controller type, treating an
 * empty string as unset. A specific gamepad key falls back to the generic gamepad key, and any
 * unset or unlisted case falls back to the default key.
 */
using Boardgame.NonVR;

namespace Onboarding
{
    public class NonVrControlTypeKeys
    {
        /// <summary>
        /// Final fallback returned when no more specific key applies; it may itself be empty.
        /// </summary>
        private string anyType;
        private string keyboardMouse;
        private string gamepadGeneric;
        private string gamepadXbox;
        private string gamepadPlayStation;

        public NonVrControlTypeKeys(string defaultKey = "", string keyboardMouse = "", string gamepadGeneric = "", string gamepadXbox = "", string gamepadPlayStation = "")
        {
            anyType = defaultKey;
            this.keyboardMouse = keyboardMouse;
            this.gamepadGeneric = gamepadGeneric;
            this.gamepadXbox = gamepadXbox;
            this.gamepadPlayStation = gamepadPlayStation;
        }

        public string GetKeyForControlType(ControllerType controlType)
        {
            // The empty string marks an unset key. A field passed as null counts as set, because
            // null != "" is true.
            string key = "";

            switch (controlType)
            {
                case ControllerType.KeyboardAndMouse:
                    {
                        if (keyboardMouse != key)
                            return keyboardMouse;
                        break;
                    }
                // Example: for Xbox with gamepadXbox empty and gamepadGeneric "A", the first test
                // fails and "A" is returned. With both empty, the break falls through to anyType.
                case ControllerType.Xbox:
                case ControllerType.SteamDeck:
                    {
                        if (gamepadXbox != key)
                            return gamepadXbox;
                        else if (gamepadGeneric != key)
                            return gamepadGeneric;
                        break;
                    }
                case ControllerType.PS4:
                case ControllerType.PS5:
                    {
                        if (gamepadPlayStation != key)
                            return gamepadPlayStation;
                        else if (gamepadGeneric != key)
                            return gamepadGeneric;
                        break;
                    }
                // These types have no dedicated key and consult only the generic gamepad key.
                case ControllerType.SwitchPro:
                case ControllerType.SteamController:
                case ControllerType.GenericGamepad:
                    {
                        if (gamepadGeneric != key)
                            return gamepadGeneric;
                        break;
                    }
            }

            // Reached after any break and by controller types that have no case above.
            return anyType;
        }
    }
}
