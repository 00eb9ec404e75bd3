/*
 * Pairs a status effect's visual data with the action to apply to it, as a plain data holder.
 */
using DataKeys;

namespace Boardgame.Ui
{
    public class StatusEffectCmd
    {
        public StatusEffectCmdAction action;
        public VisualStatusEffectData statusEffect;

        public StatusEffectCmd(StatusEffectCmdAction action, VisualStatusEffectData statusEffect)
        {
            this.action = action;
            this.statusEffect = statusEffect;
        }
    }
}
