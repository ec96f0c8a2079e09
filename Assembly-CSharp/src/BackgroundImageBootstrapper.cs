/*
 * Game-side bootstrapper that reuses the framework's background image bootstrapper without
 * changes.
 */
using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;


public class BackgroundImageBootstrapper : global::Cyrotor.Unity.Framework.BackgroundImageBootstrapper
{
}
