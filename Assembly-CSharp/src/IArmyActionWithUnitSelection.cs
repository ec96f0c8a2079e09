/// <summary>
/// An army action that acts on the units picked in the army's unit list: its CanExecute gets them (Unit[] or a unit
/// list) as its only parameter.
/// </summary>
public interface IArmyActionWithUnitSelection
{
}
