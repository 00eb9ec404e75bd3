/*
 * Declares the contract for a shop lock toggle: lock state, click callback and visibility.
 */
using System;
using UnityEngine;

public abstract class CardShopLockButtonBase : MonoBehaviour {
    public abstract void SetIsLocked(bool isLocked);
    public abstract void SetButtonClickedCallback(Action callback);
    public abstract void SetButtonVisible(bool buttonVisible);
}
