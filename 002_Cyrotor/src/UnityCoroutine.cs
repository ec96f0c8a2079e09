using System.Collections;
using UnityEngine;

/// <summary>
/// A coroutine started on a behaviour whose end can be polled with IsFinished.
/// </summary>
public class UnityCoroutine
{
	private UnityCoroutine()
	{
	}

	public bool IsFinished { get; private set; }

	public static UnityCoroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
	{
		UnityCoroutine coroutine = new UnityCoroutine();
		owner.StartCoroutine(coroutine.Run(routine));
		return coroutine;
	}

	private IEnumerator Run(IEnumerator routine)
	{
		yield return routine;
		this.IsFinished = true;
	}
}
