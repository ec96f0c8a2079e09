/*
 * Extends the framework view service with select-and-center for cities, armies, encounters and
 * positions.
 */
using Cyrotor.Unity.Framework;

public interface IViewService : Cyrotor.Unity.View.IViewService, IService
{
    /// <summary>
    /// Only the city and army overloads take preserveZoom, which defaults to true.
    /// </summary>
    void SelectAndCenter(City city, bool preserveZoom = true);

    void SelectAndCenter(Army army, bool preserveZoom = true);

    void SelectAndCenter(Encounter encounter);

    void SelectAndCenter(WorldPosition position);
}
