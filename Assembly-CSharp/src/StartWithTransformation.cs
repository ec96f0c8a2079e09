/*
 * Abstract component that applies a seeded transformation either to its own object or, through
 * ApplyTransformationToMatrix, to a given matrix.
 */
using System.Collections.Generic;

using Cyrotor.Unity.Framework;

using UnityEngine;
using System.Collections;

	public abstract class StartWithTransformation : Cyrotor.Unity.Framework.Behaviour
	{
		/// <summary>
		/// MONOBEHAVIOUR METHOD
		/// </summary>
		/// <returns></returns>
		protected override IEnumerator Start()
		{
			yield return base.Start();
		}

		public abstract void ApplyTransformation(int randomValue);

		public abstract Matrix4x4 ApplyTransformationToMatrix(int randomValue, Matrix4x4 matrix);
	}
