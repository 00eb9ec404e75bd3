/*
 * Marks one die face: its forward axis is the face normal, and it carries that face's outcome.
 */
using Boardgame.PrefabRegistries;
using UnityEngine;

public class DiceFaceNormal : MonoBehaviour
{
    [SerializeField] private Dice.Outcome value;

    public Vector3 FaceNormal => transform.forward;

    public Dice.Outcome Value => value;
}
