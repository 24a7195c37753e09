/*
 * Declares a MonoBehaviour component with no fields or methods of its own.
 */
using UnityEngine;
using Assets.scripts;

public class SlingController : MonoBehaviour {
}
