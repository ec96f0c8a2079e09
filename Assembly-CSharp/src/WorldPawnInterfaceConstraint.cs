/*
 * Exposes one tunable float component setting, SelectorFXHeight, defaulting to 0.8.
 */
using UnityEngine;

public class WorldPawnInterfaceConstraint : MonoBehaviour
{
    public float SelectorFXHeight = 0.8f;
}
