/// <summary>
/// Droppable that carries an integer quantity.
/// </summary>
public interface IDroppableWithQuantity
{
    int Quantity { get; }
}
