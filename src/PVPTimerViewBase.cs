/*
 * Contract for timer displays driven by PVPTimerController: show, hide, and per-tick text refresh.
 */
using UnityEngine;

public abstract class PVPTimerViewBase : MonoBehaviour
{
    public abstract void Show(double endTime);
    public abstract void Hide();
    public abstract void UpdateText(double timeLeft);
}
