/*
 * Background movie bootstrapper that adds nothing to its base class.
 */
using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;


public class BackgroundMovieBootstrapper : BackgroundBinkMovieBootstrapper
{
}
