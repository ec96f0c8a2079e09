/*
 * Supplies parent simulation descriptor references along with a default class.
 */
using System.Collections.Generic;
using Cyrotor;

public interface IParentDescriptorProvider
{
    StaticString DefaultClass { get; }

    IEnumerable<ParentSimulationDescriptorReference> GetParentDescriptors();
}
