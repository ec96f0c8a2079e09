using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;


/// <summary>
/// Uses the framework bootloader under this name.
/// </summary>
public class Bootloader : global::Cyrotor.Unity.Framework.Bootloader
{
}
