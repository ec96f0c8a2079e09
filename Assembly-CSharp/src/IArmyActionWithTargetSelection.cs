/*
 * Contract that fills a target list for an army action and collects failure flags through a ref
 * list.
 */
using System.Collections.Generic;

public interface IArmyActionWithTargetSelection
{
    void FillTargets(Army army, List<IGameEntity> targets, ref List<Cyrotor.StaticString> failureFlags);
}
