/*
 * Generic repository that registers and unregisters instances and can be enumerated typed or
 * untyped.
 */
using System.Collections;
using System.Collections.Generic;

public interface IRepositoryService<T> : IEnumerable, IEnumerable<T>
{
    void Register(T instance);

    void Unregister(T instance);
}
