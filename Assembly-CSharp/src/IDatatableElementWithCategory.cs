/// <summary>
/// Datatable element that exposes a category.
/// </summary>
public interface IDatatableElementWithCategory
{
    Cyrotor.StaticString Category { get; }
}
