/*
 * On start, jumps this object's Animator to a random point of its current state, then removes only
 * this component.
 */
using Cyrotor.Unity.Framework;

using UnityEngine;

public class StartWithRandomAnimationTime : Cyrotor.Unity.Framework.Behaviour
{

    #region Private Methods

    protected virtual void Start()
    {
        Animator animator = GetComponent<Animator>();
        animator.ForceStateNormalizedTime(Random.Range(0f, 1f));
        Destroy(this);
    }

    #endregion Private Methods

}
