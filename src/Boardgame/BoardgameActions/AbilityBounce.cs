/*
 * Models how an ability's path is redirected by a board piece: each bounce supplies an entry tile,
 * an exit tile and a sequence node to run for the redirect. A portal bounce enters at one portal's
 * min grid tile and exits at its paired portal's, and its node passes both pieces to
 * Portal.OnUsePortal. A deflect bounce enters and exits at the deflector's own tile; its node can
 * clear the deflector's deflect effect states and then shows the localized deflect notice on that
 * piece.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Sequence;
using Fidelity.Localization;
using JetBrains.Annotations;

namespace Boardgame.BoardgameActions
{
    [UsedImplicitly]
    public abstract class AbilityBounce
    {
        public abstract IntPoint2D BounceEnter();
        public abstract IntPoint2D BounceExit();

        public abstract ISequenceNode TriggerBounceActions();
    }

    public class PortalBounce : AbilityBounce
    {
        /// <summary>
        /// The piece the ability reached and the paired portal it comes out of; both are fixed at
        /// construction.
        /// </summary>
        private readonly Piece _entry,
            _exit;

        public PortalBounce(Piece entry, Piece exit)
        {
            _entry = entry;
            _exit = exit;
        }

        public override IntPoint2D BounceEnter()
        {
            return _entry.gridPos.min;
        }

        public override IntPoint2D BounceExit()
        {
            return _exit.gridPos.min;
        }

        public override ISequenceNode TriggerBounceActions()
        {
            return new LambdaSequenceNode(() => Portal.OnUsePortal(_entry, _exit));
        }
    }

    public class DeflectBounce : AbilityBounce
    {
        private readonly Piece _deflector;
        /// <summary>
        /// Set when the deflecting ability consumes the deflect status, so the status is removed
        /// when the bounce runs.
        /// </summary>
        private readonly bool clearDeflectStatus;
        private const string deflectLocalizationKey = "Ui/pieceUi/notification/deflect";
        public DeflectBounce(Piece deflector, bool clearDeflectStatus)
        {
            _deflector = deflector;
            this.clearDeflectStatus = clearDeflectStatus;
        }
        
        public override IntPoint2D BounceEnter()
        {
            return _deflector.gridPos.min;
        }

        public override IntPoint2D BounceExit()
        {
            return _deflector.gridPos.min;  // The miss cone in this position will cause this to instead do damage to an adjacent tile.
        }

        public override ISequenceNode TriggerBounceActions()
        {
            // The work sits inside a LambdaSequenceNode, so it happens when the sequence reaches
            // this node, not when TriggerBounceActions is called.
            return new LambdaSequenceNode(() =>
                             {
                                if (clearDeflectStatus)
                                {
                                    _deflector.DisableEffectStates(StatusEffectsConfig.effectsDeflect);
                                }
                                 
                                 var locale = Fidelity.Singleton.Singleton<Locale>.Instance;
                                 var deflectMessage = locale.GetString(deflectLocalizationKey);
                                 Notification.ShowGoldenText(_deflector, _deflector.GameObject, deflectMessage);
                             });
        }
    }
}
