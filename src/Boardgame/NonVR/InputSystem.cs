/*
 * Gathers every non-VR input action into one object, grouped into nested classes by context: focus
 * and fixed camera, menus, common, board interactions, shared gameplay, cards, pointer, party UI
 * and debug. Each group is a plain holder of action fields that other code reads from and raises.
 * Discrete actions are created with their owner, while the continuous camera actions start out
 * null. Groups share no state: same-named actions in different groups are separate instances.
 */
namespace Boardgame.NonVR
{
    public class InputSystem
    {
        /// <summary>
        /// These group references are readonly, so each group object lasts as long as this
        /// InputSystem, though the action fields inside a group can still be replaced.
        /// </summary>
        public readonly FocusCameraInputs FocusCamera = new FocusCameraInputs();
        public readonly FixedCameraInputs FixedCamera = new FixedCameraInputs();
        public readonly MenuInputs Menu = new MenuInputs();
        public readonly CommonInputs Common = new CommonInputs();
        public readonly InteractionsInputs Interactions = new InteractionsInputs();
        public readonly GameplayCommonInputs GameplayCommon = new GameplayCommonInputs();
        public readonly CardsInputs Cards = new CardsInputs();
        public readonly PointerInputs Pointer = new PointerInputs();
        public readonly PartyUIInputs PartyUI = new PartyUIInputs();
        /// <summary>
        /// Unlike the other groups, this field is not readonly, so the whole debug group can be
        /// swapped for another instance after construction.
        /// </summary>
        public DebugInputs Debug = new DebugInputs();

        /// <summary>
        /// Camera controls for the focus view: stepping between targets, a bool slow-down state,
        /// continuous movement, and picking a hero by an int value.
        /// </summary>
        public class FocusCameraInputs
        {
            public InputActions.DiscreteInputAction nextTarget = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction previousTarget = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction<bool> slowDownInput = new InputActions.DiscreteInputAction<bool>();
            /// <summary>
            /// This field and the three continuous actions after it have no initializer, so they
            /// stay null until something assigns them; reading them before that yields null.
            /// </summary>
            public InputActions.ContinuousInputAction<UnityEngine.Vector2> move;
            /// <summary>
            /// The payload pairs the float input with a flag named isContinuous, so one action
            /// carries both the value and that flag.
            /// </summary>
            public InputActions.ContinuousInputAction<(float input, bool isContinuous)> rotate;
            public InputActions.ContinuousInputAction<float> distance;
            public InputActions.ContinuousInputAction<float> upDown;
            public InputActions.DiscreteInputAction<int> focusHero = new InputActions.DiscreteInputAction<int>();
        }

        /// <summary>
        /// Holds only a continuous look action, which also has no initializer and starts as null.
        /// </summary>
        public class FixedCameraInputs
        {
            public InputActions.ContinuousInputAction<UnityEngine.Vector2> look;
        }

        /// <summary>
        /// Menu navigation uses a Vector2 payload here, while changeSelection, changeTab and scroll
        /// each carry a single float.
        /// </summary>
        public class MenuInputs
        {
            public InputActions.DiscreteInputAction<UnityEngine.Vector2> navigate = new InputActions.DiscreteInputAction<UnityEngine.Vector2>();
            public InputActions.DiscreteInputAction submit = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction cancel = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction<float> changeSelection = new InputActions.DiscreteInputAction<float>();
            public InputActions.DiscreteInputAction<float> changeTab = new InputActions.DiscreteInputAction<float>();
            public InputActions.DiscreteInputAction info = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction viewStatuses = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction<float> scroll = new InputActions.DiscreteInputAction<float>();
        }

        /// <summary>
        /// Talking and pause actions; enableTalking carries a bool, so one action can report both
        /// turning on and turning off.
        /// </summary>
        public class CommonInputs
        {
            public InputActions.DiscreteInputAction<bool> enableTalking = new InputActions.DiscreteInputAction<bool>();
            public InputActions.DiscreteInputAction pause = new InputActions.DiscreteInputAction();
        }

        /// <summary>
        /// Board interaction actions; the die roll is split into separate start, end and cancel
        /// actions rather than one action with a payload.
        /// </summary>
        public class InteractionsInputs
        {
            /// <summary>
            /// Carries a CameraOrTileHighlightContext value to whoever listens.
            /// </summary>
            public InputActions.DiscreteInputAction<CameraOrTileHighlightContext> setCameraOrTileHighlightContext = new InputActions.DiscreteInputAction<CameraOrTileHighlightContext>();
            public InputActions.DiscreteInputAction submitMove = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction cancelInteraction = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction startDieRoll = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction endDieRoll = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction cancelDieRoll = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction ping = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction<bool> enableDrawing = new InputActions.DiscreteInputAction<bool>();
            public InputActions.DiscreteInputAction switchToPartyView = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction switchToCardsView = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction switchToNPCView = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction<bool> skipTurn = new InputActions.DiscreteInputAction<bool>();
        }

        /// <summary>
        /// Submit and cancel here are separate objects from the Menu, Cards and PartyUI ones, so a
        /// listener on one set is not raised by another.
        /// </summary>
        public class GameplayCommonInputs
        {
            public InputActions.DiscreteInputAction<bool> lookFromAvatar = new InputActions.DiscreteInputAction<bool>();
            public InputActions.DiscreteInputAction commonSubmit = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction commonCancel = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction nextCardHand = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction previousCardHand = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction<UnityEngine.Vector2> moveTileMarker = new InputActions.DiscreteInputAction<UnityEngine.Vector2>();
            public InputActions.DiscreteInputAction skipTutorial = new InputActions.DiscreteInputAction();
        }

        /// <summary>
        /// Card-hand actions; navigate here carries a float, unlike the Vector2 navigate actions in
        /// Menu and PartyUI.
        /// </summary>
        public class CardsInputs
        {
            public InputActions.DiscreteInputAction<float> navigate = new InputActions.DiscreteInputAction<float>();
            public InputActions.DiscreteInputAction<UnityEngine.Vector2> move = new InputActions.DiscreteInputAction<UnityEngine.Vector2>();
            public InputActions.DiscreteInputAction cancel = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction submit = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction trash = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction trade = new InputActions.DiscreteInputAction();
            /// <summary>
            /// Carries a bool with each raise.
            /// </summary>
            public InputActions.DiscreteInputAction<bool> mouseCancelStateChanged = new InputActions.DiscreteInputAction<bool>();
        }

        /// <summary>
        /// Pointer actions with no payload; grabbing is split into separate start and end actions.
        /// </summary>
        public class PointerInputs
        {
            public InputActions.DiscreteInputAction interact = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction startGrab = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction endGrab = new InputActions.DiscreteInputAction();
        }

        /// <summary>
        /// Party UI keeps its own navigate, submit and cancel, with navigate using a Vector2 as in
        /// Menu.
        /// </summary>
        public class PartyUIInputs
        {
            public InputActions.DiscreteInputAction<UnityEngine.Vector2> navigate = new InputActions.DiscreteInputAction<UnityEngine.Vector2>();
            public InputActions.DiscreteInputAction submit = new InputActions.DiscreteInputAction();
            public InputActions.DiscreteInputAction cancel = new InputActions.DiscreteInputAction();
        }

        /// <summary>
        /// Holds the single action for toggling the console.
        /// </summary>
        public class DebugInputs
        {
            public InputActions.DiscreteInputAction toggleConsole = new InputActions.DiscreteInputAction();
        }
    }
}
