/*
 * Plays, stops and resets haptic feedback per hand, either by id or by audio group name, with a
 * Tick method.
 */
namespace Boardgame.Haptic
{
    public interface IHapticModule
    {
        void Play(HapticHand hapticHand, HapticId hapticId, bool loop = false);
        void Play(HapticHand hapticHand, string audioGroupName, bool playOnSpeaker = true, bool loop = false);
        void TurnOff(HapticHand hapticHand);
        void Reset(HapticHand hapticHand, HapticId hapticId);
        void Tick();
    }
}
