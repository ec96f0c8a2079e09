/*
 * Moves a spawned projectile along its Bézier path each frame at SpeedMax scaled by the current
 * arc's speed coefficient. Once a set fraction of the path is covered, it fades the alpha of its
 * tinted particle materials. Init must be called before the first Update, since it supplies the
 * path and starts the motion. When the path reports its end, ProjectileHit is raised once and the
 * object destroys itself.
 */
using System;
using Cyrotor.Math;
using Cyrotor.Unity.Framework;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Behaviour = Cyrotor.Unity.Framework.Behaviour;

public class WorldBattleProjectile : Behaviour
{
	private bool isMoving;

	private Transform projectileTransform;

	private List<Material> projectileMaterials;

	public float ProgressionRatioBeforeFadeOut { get; private set; }

	public float SpeedMax { get; private set; }

	private BezierPathDetailed MotionSpline { get; set; }

	private float DistanceOnMotionSpline { get; set; }

	private BezierPathDetailed.ArcData CurrentMotionSplineArc { get; set; }

	public event EventHandler ProjectileHit;

	public void Init(BezierPathDetailed path, float speedMax, float progressionRatioBeforeFadeOut)
	{
		SpeedMax = speedMax;
		MotionSpline = path;
		ProgressionRatioBeforeFadeOut = progressionRatioBeforeFadeOut;
		DistanceOnMotionSpline = 0f;
		CurrentMotionSplineArc = MotionSpline.GetArcByIndex(0);
		isMoving = true;
		// Collects only the particle materials that have a _TintColor property, since only those
		// are faded later.
		ParticleSystem[] componentsInChildren = GetComponentsInChildren<ParticleSystem>();
		projectileMaterials = new List<Material>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			Material[] materials = componentsInChildren[i].renderer.materials;
			for (int j = 0; j < materials.Length; j++)
			{
				if (materials[j].HasProperty("_TintColor"))
				{
					projectileMaterials.Add(materials[j]);
				}
			}
		}
	}

	public void ForceDestruction()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	protected override IEnumerator Start()
	{
		projectileTransform = base.transform;
		yield return base.Start();
	}

	private void Update()
	{
		if (!isMoving)
		{
			return;
		}
		// Runs at full SpeedMax when no current arc is known.
		float speedCoefficient = 1f;
		if (CurrentMotionSplineArc != null)
		{
			speedCoefficient = CurrentMotionSplineArc.SpeedCoef;
		}
		float speed = SpeedMax * speedCoefficient;
		DistanceOnMotionSpline += speed * Time.deltaTime;
		Vector3 position = Vector3.zero;
		Quaternion rotation = Quaternion.identity;
		BezierPathDetailed.ArcData arc = CurrentMotionSplineArc;
		bool reachedEnd = false;
		// A false return from GetCurvePositionAndRotation marks the end of the path; arc is passed
		// by reference, so the current arc advances with the distance.
		reachedEnd = !MotionSpline.GetCurvePositionAndRotation(DistanceOnMotionSpline, ref arc, ref position, ref rotation);
		projectileTransform.position = position;
		projectileTransform.rotation = rotation;
		CurrentMotionSplineArc = arc;
		// Skips fading on a zero-length path so the division never runs on zero.
		if (MotionSpline.CurveLength > float.Epsilon)
		{
			float progressionRatio = DistanceOnMotionSpline / MotionSpline.CurveLength;
			if (progressionRatio >= ProgressionRatioBeforeFadeOut)
			{
				// Alpha falls linearly from 1 to 0 over the rest of the path: with a ratio of 0.8,
				// at 90% of the curve alpha is 1 - 0.1/0.2 = 0.5.
				float fadingValue = 1f - (progressionRatio - ProgressionRatioBeforeFadeOut) / (1f - ProgressionRatioBeforeFadeOut);
				SetFadingValue(fadingValue);
			}
		}
		if (reachedEnd)
		{
			// Stopping first ensures the hit is raised only once.
			isMoving = false;
			if (this.ProjectileHit != null)
			{
				this.ProjectileHit(this, new EventArgs());
			}
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void SetFadingValue(float fadingValue)
	{
		for (int i = 0; i < projectileMaterials.Count; i++)
		{
			Color color = projectileMaterials[i].GetColor("_TintColor");
			color.a = fadingValue;
			projectileMaterials[i].SetColor("_TintColor", color);
		}
	}
}
