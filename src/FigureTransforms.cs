/*
 * Holds assigned transforms for head, both hands and a shoot point.
 */
using UnityEngine;

public class FigureTransforms : MonoBehaviour
{
	public Transform headTransform;

	public Transform leftHandTransform;

	public Transform rightHandTransform;

	public Transform shootTransform;
}
