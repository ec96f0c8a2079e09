/*
 * Calls Amas.TestAVT once when the behaviour starts, then ends the coroutine; Update does nothing.
 */
using System.Collections;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;

public class AmasTest : Behaviour
{
    private Amas amas;

    protected override IEnumerator Start()
    {
        Amas.TestAVT();

        yield break;
    }

    protected virtual void Update()
    {
    }
}
