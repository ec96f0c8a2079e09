/// <summary>
/// Screens of the game interface: empire, city list, research, academy, quest, military, diplomacy,
/// marketplace and menu.
/// </summary>
public enum GameScreenType
{
    Empire,
    CityList,
    Research,
    Academy,
    Quest,
    Military,
    Diplomacy,
    Marketplace,
    Menu
}
