/*
 * Raises OnCollision each time this collider starts touching another. With no subscriber, nothing
 * happens.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

public class Shaker : MonoBehaviour
{
    public Action OnCollision;

    private void OnCollisionEnter(Collision other) {
        OnCollision?.Invoke();
    }
}
