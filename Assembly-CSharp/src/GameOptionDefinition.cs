/*
 * Option definition that files its value in the registry under the game settings prefix.
 */
#region Using Directives
using Cyrotor;
using System.Xml.Serialization;
#endregion

/// <summary>
/// Describes a representable command for a game option.
/// </summary>
public class GameOptionDefinition : OptionDefinition {
    #region Fields
    public static StaticString Advanced = new StaticString("Advanced");
    private static readonly StaticString RegistryPathPrefix = (StaticString)"Settings/Game";
    #endregion

    [XmlIgnore]
    public override string RegistryPath {
        get {
            // For a Name of Speed, this yields "Settings/Game/Speed".
            return GameOptionDefinition.RegistryPathPrefix + "/" + this.Name;
        }
    }
}
