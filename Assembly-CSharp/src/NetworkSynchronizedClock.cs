/*
 * MonoBehaviour with an empty body that adds no members of its own.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NetworkSynchronizedClock : MonoBehaviour { }
