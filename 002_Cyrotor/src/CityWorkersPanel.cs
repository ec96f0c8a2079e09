/// <summary>
/// The city's workers section, placed by the city's meta panel.
/// </summary>
public class CityWorkersPanel : GuiPanel
{
}
