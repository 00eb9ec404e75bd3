/*
 * Shows the HUD's turn messages through a stack of small states whose top entry owns the shared
 * text label. An idle state is pushed first in Awake, and none of the pop or remove paths take it
 * out. Turn events from the piece-and-turn controller push either a timed start-of-turn callout or
 * a lasting turn banner, and the end-turn flow pushes a countdown over them. Initialize must run
 * before turn events are handled, and an outside caller drives Tick, which forwards to the top
 * state only. States write the label through SetColorizedText and pop themselves back through the
 * view.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Fidelity.Localization;
using Fidelity.Singleton;
using Fidelity;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class NonVrHudMessageView : MonoBehaviour, Boardgame.Ui.IEndTurnView
    {
        /// <summary>
        /// Seconds a start-of-turn callout stays on top before it pops itself back to the state
        /// below.
        /// </summary>
        [SerializeField] private float    startTurnCalloutDuration   = 2f;
        /// <summary>
        /// Seconds the idle state waits after becoming top before it re-shows your start-of-turn
        /// callout; the value is passed to IdleState once in Awake, so later inspector changes do
        /// not reach it.
        /// </summary>
        [SerializeField] protected float  yourTurnCalloutWaitDuration = 2f;

        [SerializeField] private LocalizedText  localizer;
        [SerializeField] protected ControlPromptGlyph controlPrompt;

        [SerializeField] Color friendsTurnCalloutColor;
        [SerializeField] Color enemiesTurnCalloutColor;

        PieceAndTurnController pieceAndTurnController;
        CosmeticsArtConfig cosmeticsArtConfig;

        /// <summary>
        /// Held in fields so OnDestroy removes the same delegate instances that Initialize added;
        /// if Initialize never ran they are null, and removing null leaves the static events
        /// unchanged.
        /// </summary>
        PieceAndTurnController.PieceCallback  newTurnStartedDelegate;
        PieceAndTurnController.SimpleCallback youJoinedDelegate;
        
        IdleState idleState;
        TimedMessageState startTurnCalloutState;
        TurnMessageState otherTurnCalloutState;
        EndTurnCountdownState endTurnCountdownState;

        /// <summary>
        /// False during onboarding, while paused, and while input is in the card, NPC or menu
        /// contexts; it gates both the skip prompt text and whether your own turn gets a short
        /// callout instead of a lasting banner.
        /// </summary>
        protected bool CanShowSkipPrompt => !GameHub.IsOnboarding
            && GlobalCanvasSystem.CurrentState != NonVrCanvasState.Pause
            && Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.CurrentInputContext != GameInputContextType.Gameplay_Cards
            && Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.CurrentInputContext != GameInputContextType.Gameplay_NPC_Basic
            && Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.CurrentInputContext != GameInputContextType.Gameplay_NPC_Cards
            && Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.CurrentInputContext != GameInputContextType.Menus;

        /// <summary>
        /// Keyed by raw text and color, so repeated turn messages reuse the same rich-text string
        /// instead of rebuilding it.
        /// </summary>
        Dictionary<(string text, Color color), string>  colorizedTextCache;
        List<IState>                                    stateStack;
        /// <summary>
        /// Player and piece of the latest player turn; currentPieceID lets the idle state rebuild
        /// your callout later.
        /// </summary>
        PlayerId currentPlayerID = PlayerId.Invalid;
        int      currentPieceID  = -1;
        bool     initialized     = default;
        bool     inGamepadMode   = default;


        public bool InGamepadMode
        {
            get
            {
                return inGamepadMode;
            }
            // Switching input mode rebuilds the skip prompt so its button glyph matches the new
            // mode.
            set
            {
                inGamepadMode = value;
                idleState.RefreshLocalizedIdleString();
            }
        }

        /// <summary>
        /// Builds each state once and seeds the stack with the idle state, so CurrentState has an
        /// entry even before Initialize; no Enter runs for this first push.
        /// </summary>
        void Awake()
        {
            colorizedTextCache = new Dictionary<(string, Color), string>(capacity: 16);

            idleState  = new IdleState(this, yourTurnCalloutWaitDuration);
            startTurnCalloutState  = new TimedMessageState(this);
            otherTurnCalloutState  = new TurnMessageState(this);
            endTurnCountdownState  = new EndTurnCountdownState(this);
            
            stateStack = new List<IState>(capacity: 4);
            InternalPushState(idleState);
        }

        public void Initialize( PieceAndTurnController pieceAndTurnController,
                                CosmeticsArtConfig cosmeticsArtConfig ) {

            this.pieceAndTurnController = pieceAndTurnController;
            this.cosmeticsArtConfig = cosmeticsArtConfig;
            
            newTurnStartedDelegate  = OnNewTurnStarted;
            PieceAndTurnController.OnNewTurn += newTurnStartedDelegate;
            
            youJoinedDelegate  = DetectCurrentPlayer;
            PieceAndTurnController.OnMyPieceSpawned += youJoinedDelegate;
            
            // Runs once now so a turn already in progress at initialization gets its message
            // without waiting for the next turn event.
            DetectCurrentPlayer();

            initialized = true;
        }

        void OnEnable()
        {
          idleState.RefreshLocalizedIdleString();
        }

        void OnDestroy()
        {
            PieceAndTurnController.OnNewTurn -= newTurnStartedDelegate;
            PieceAndTurnController.OnMyPieceSpawned -= youJoinedDelegate;
        }

        public void Tick()
        {
            // Buried states do not tick, but timers based on Time.time keep running while they are
            // covered.
            CurrentState.Tick();
        }

        /// <summary>
        /// Finds a piece for the remembered player, falling back to the first player piece found
        /// anywhere, then adopts that piece's player id and replays its turn message. Called from
        /// Initialize and whenever your own piece spawns.
        /// </summary>
        void DetectCurrentPlayer()
        {
            Piece piece = pieceAndTurnController.GetActivePieceForPlayer(currentPlayerID);
            if( piece == null ) {
                piece = pieceAndTurnController.FindFirstPiece(p => p.IsPlayer(), PieceAndTurnController.SearchPiece.All);
            }

            if( piece != null ) {
                pieceAndTurnController.TryGetPlayerIdFromPieceId(piece.networkID, out var playerId);
                currentPlayerID = playerId;
                OnNewTurnStarted(piece.networkID);
            }
        }

        public bool IsMyTurn()
        {
          // The initialized check keeps the idle state's refresh during Awake from reaching the
          // controller before Initialize assigns it.
          return initialized && pieceAndTurnController.IsMyTurn();
        }

        /// <summary>
        /// Pieces not found in the turn queue are ignored. Player turns record the current player
        /// and piece; non-player pieces on team One or Two get the friend or enemy text, and pieces
        /// on any other team leave the display as it is.
        /// </summary>
        void OnNewTurnStarted(int pieceID) {
            if(!pieceAndTurnController.TryGetPiece(pieceID, out var piece, search: PieceAndTurnController.SearchPiece.TurnQueue)) { return; }
            
            var locale = Singleton<Locale>.Instance;

            if( piece.IsPlayer() ) {
                pieceAndTurnController.TryGetPlayerIdFromPieceId(pieceID, out var playerID);
                currentPieceID = pieceID;
                currentPlayerID = playerID;

                bool isMyTurn = playerID == PlayerHub.MyPlayerID;
                string turnMessage = GetTurnMessage(isMyTurn, piece);
                // Your own turn, when the skip prompt may show, gets a short callout that pops
                // back to the idle state's skip prompt; every other case gets a banner that stays
                // until replaced.
                if( isMyTurn && CanShowSkipPrompt ) { 
                    ShowStartTurnCallout(message: turnMessage);
                } else {
                    ShowFullTurnCallout(message: turnMessage);
                }

            } else if( piece.Team == Team.One ) {
                string friends = GetColorizedText(locale.GetString("Ui/turnMeter/friendTurn"), friendsTurnCalloutColor);
                ShowFullTurnCallout(message: friends);

            } else if( piece.Team == Team.Two ) {
                string enemies = GetColorizedText(locale.GetString("Ui/turnMeter/enemyTurn"), enemiesTurnCalloutColor);
                ShowFullTurnCallout(message: enemies);
            }
        }

        string GetTurnMessage(bool myTurn, Piece piece) {
            PortraitSetting portrait = PortraitSetting.GetForPiece(piece, pieceAndTurnController, cosmeticsArtConfig);
            var locale = Singleton<Locale>.Instance;

            // Other players, and every player in skirmish mode, get the formatted other-player
            // string with the portrait name colored; otherwise the my-turn string is colored with
            // the portrait color.
            if ( !myTurn || GameHub.GameModeSkirmish ) {
                return locale.Format($"Ui/turnMeter/otherPlayerTurn", GetColorizedText(portrait.name, portrait.color));
            } else {
                return GetColorizedText(locale.GetString("Ui/turnMeter/myTurn"), portrait.color);
            }

        }

        void SetColorizedText( string colorizedText ) {
            localizer.ShowRawText(colorizedText);
        }

        /// <summary>
        /// Exit runs on the old top before the push and Enter on the new one after, so only the
        /// entered state writes the label.
        /// </summary>
        void PushState( IState state ) {
            CurrentState.Exit();
            InternalPushState(state);
            CurrentState.Enter();
        }

        /// <summary>
        /// Enter on the uncovered state rewrites the label with its own text; for IdleState it also
        /// restarts the wait timer.
        /// </summary>
        void PopState() {
            CurrentState.Exit();
            InternalPopState();
            CurrentState.Enter();
        }

        /// <summary>
        /// Removes a state from anywhere in the stack without Exit or Enter, for when the state is
        /// buried and the label belongs to another state.
        /// </summary>
        void PopSubState( IState state ) {
            UnityEngine.Debug.Log("[NonVrHudMessageView::PopSubState]");
            stateStack.Remove(state);
        }

        void InternalPushState( IState state ) {
            stateStack.Add(state);
        }

        void InternalPopState() {
            stateStack.RemoveAt(stateStack.Count - 1);
        }

        IState CurrentState => stateStack[^1];

        void ShowStartTurnCallout( string message ) {
            // Drops any earlier callout from anywhere in the stack, so at most one callout state
            // is in it when the new one is pushed.
            stateStack.RemoveAll(state => state == startTurnCalloutState || state == otherTurnCalloutState);
            // The callout's timer starts here, not in Enter.
            startTurnCalloutState.Prepare(message, startTurnCalloutDuration);
            PushState(startTurnCalloutState);
        }

        protected void ShowStartYourTurnCallout()
        {
            // Rebuilds your turn message from the piece of the last player turn, or else from any
            // of your pieces for which it is your turn; if none is found nothing is pushed, and
            // the idle state calls this again on each tick.
            if (!pieceAndTurnController.TryGetPiece(currentPieceID, out var piece, PieceAndTurnController.SearchPiece.All))
            {
                piece = pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID).Find(p => pieceAndTurnController.IsMyPieceAndMyTurn(p.networkID));
            }

            if (piece != null)
            {
                ShowStartTurnCallout(GetTurnMessage(true, piece));
            }
        }

        void ShowFullTurnCallout( string message ) {
            // Skips the push when the same banner text is already anywhere in the stack, so a
            // repeated turn event does not re-enter it or lift it above a countdown.
            foreach( IState state in stateStack ) {
                if( state == otherTurnCalloutState && otherTurnCalloutState.message == message ) {
                    return;  // no need to shadow wth the same message
                }
            }

            stateStack.RemoveAll(state => state == startTurnCalloutState || state == otherTurnCalloutState);
            otherTurnCalloutState.Prepare(message);
            PushState(otherTurnCalloutState);
        }

        /// <summary>
        /// True only while the countdown is the top state, not while it is buried under a newer
        /// callout.
        /// </summary>
        public bool IsShowing => CurrentState == endTurnCountdownState;

        public void ShowCountdown()
        {
            // Outside the Playing canvas state the countdown is never pushed, and a later
            // HideCountdown finds nothing to remove.
            if (GlobalCanvasSystem.CurrentState != NonVrCanvasState.Playing)
            {
                return;
            }
            PushState(endTurnCountdownState);
        }

        public void UpdateCountdown( float progress ) {
            endTurnCountdownState.UpdateSkipProgress(progress);
        }

        public void HideCountdown() {
            // A buried countdown is removed in place so the state on top keeps the label.
            if( IsShowing ) {
                PopState();
            } else {
                PopSubState(endTurnCountdownState);
            }
        }

        string GetColorizedText( string rawText, Color color ) {
            var key = (rawText, color);
            if( colorizedTextCache.TryGetValue(key, out string result) ) {
                return result;
            }

            // ToHtmlStringRGBA gives eight hex digits, so opaque red (1,0,0,1) produces
            // <color=#FF0000FF>text</color>.
            var colorText = ColorUtility.ToHtmlStringRGBA(color);
            var colorizedText = "<color=#" + colorText + ">" + rawText + "</color>";
            colorizedTextCache.Add(key, colorizedText);
            return colorizedText;
        }

        void Log( string text ) {
        }

        /// <summary>
        /// Each state is a reused instance owned by the view: Enter runs when it becomes top, Exit
        /// when PushState covers it or PopState removes it, and Tick once per view Tick while on
        /// top.
        /// </summary>
        interface IState {
            void Enter();
            void Exit();
            void Tick();
        }

        /// <summary>
        /// Bottom state shown between callouts: during your turn it shows the skip prompt and,
        /// after the wait duration, re-raises your start-of-turn callout.
        /// </summary>
        class IdleState : IState {
            private string      pressToSkipText;
            private readonly float yourTurnWaitDuration;
            private float yourTurnStartTime;
            private readonly NonVrHudMessageView messageView;

            public IdleState(NonVrHudMessageView messageView, float waitDuration)
            {
                this.messageView = messageView;
                this.yourTurnWaitDuration = waitDuration;
                RefreshLocalizedIdleString();
            }

            public void RefreshLocalizedIdleString() {
                // Outside your turn, or when skipping is not allowed, the label is left as the
                // previous state set it.
                if (!messageView.CanShowSkipPrompt || !messageView.IsMyTurn()) return;
                var buttonMapping = messageView.controlPrompt.CurrentDisplayedMappingWithAffixes;
                pressToSkipText = Singleton<Locale>.Instance.Format("Ui/controlPrompts/gameplay/skipTurn", buttonMapping);
                messageView.SetColorizedText(pressToSkipText);
            }

            public void Enter()
            {
              // Restarting here makes each return to idle wait the full duration again; with both
              // default durations at 2 seconds, the callout comes back about every 4 seconds while
              // idle stays on top.
              yourTurnStartTime = Time.time;
              RefreshLocalizedIdleString();
            }
            public void Exit()
            {

            }
            public void Tick()
            {
                var yourTurnElapsed = Time.time - yourTurnStartTime;
                // In gamepad mode the prompt is rebuilt every tick so the shown glyph follows the
                // control prompt's current mapping.
                if (messageView.InGamepadMode)
                {
                    RefreshLocalizedIdleString();
                }

                if (yourTurnElapsed >= yourTurnWaitDuration)
                {
                    messageView.ShowStartYourTurnCallout();
                }
            }
        }

        /// <summary>
        /// Shows a prepared message and pops itself once its duration has passed since Prepare;
        /// because Time.time keeps advancing while it is buried, it may pop on its first tick after
        /// being uncovered.
        /// </summary>
        class TimedMessageState : IState {
            readonly NonVrHudMessageView messageView;

            float startTime;
            float duration;
            string message;

            public TimedMessageState( NonVrHudMessageView messageView ) {
                this.messageView = messageView;
            }

            public void Prepare(string message, float duration)
            {
                this.duration = duration;
                this.message  = message;
                startTime     = Time.time;
            }

            public void Enter()
            {
                messageView.SetColorizedText(message);
            }

            public void Exit()
            {

            }

            public void Tick()
            {
                var elapsed = Time.time - startTime;
                if(elapsed >= duration) {
                    messageView.PopState();
                }
            }
        }

        /// <summary>
        /// Banner with no timer: it stays until a later callout removes it or another state covers
        /// it. The message is public so ShowFullTurnCallout can compare it.
        /// </summary>
        class TurnMessageState : IState {
            readonly NonVrHudMessageView messageView;

            public string message;

            public TurnMessageState( NonVrHudMessageView messageView ) {
                this.messageView = messageView;
            }

            public void Prepare( string message ) {
                this.message = message;
            }

            public void Enter() {
                messageView.SetColorizedText(message);
            }

            public void Exit() {
            }

            public void Tick() {
            }
        }

        /// <summary>
        /// Countdown whose frame is picked from a skip progress set from outside through
        /// UpdateSkipProgress, not from time.
        /// </summary>
        class EndTurnCountdownState : IState {
            /// <summary>
            /// Wraps the fragment in a fixed color and inserts it into the localized skip-turn
            /// string.
            /// </summary>
            static string   ColorizeText(string text) { return Singleton<Locale>.Instance.Format("Ui/cardHand/skipTurn", "<color=#FFE455>" + text + "</color>"); }

            /// <summary>
            /// Twelve frames, four per digit, shown in order as progress rises.
            /// </summary>
            static readonly string[]    countDownTexts = new [] {
                "3", "3.", "3..", "3...",
                "2", "2.", "2..", "2...",
                "1", "1.", "1..", "1...",
            };

            float                       progress;
            readonly NonVrHudMessageView messageView;

            public EndTurnCountdownState( NonVrHudMessageView messageView ) {
                this.messageView = messageView;
            }

            public void Enter()
            {
                // Each showing starts at the first frame, whatever progress was left from the last
                // countdown.
                progress = 0f;
                messageView.SetColorizedText(ColorizeText(countDownTexts[0]));
            }

            public void Exit()
            {

            }

            public void Tick()
            {
                // Progress 0 to 1 maps across the array: 0.5 gives floor(6) = index 6, "2..", and
                // 1.0 gives 12, which the clamp turns into 11, "1...".
                var indexInCountdownArray = Mathf.FloorToInt(progress * countDownTexts.Length);
                indexInCountdownArray = Math.Min(indexInCountdownArray, countDownTexts.Length - 1);

                string colorizedText = ColorizeText(countDownTexts[indexInCountdownArray]);
                messageView.SetColorizedText(colorizedText);
            }

            public void UpdateSkipProgress(float progress) {
                this.progress = progress;
            }
        }
    }
}
