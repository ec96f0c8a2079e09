/*
 * Option definition that files its value in the registry under the world generator settings
 * prefix.
 */
#region Using Directives
using Cyrotor;
using System.Xml.Serialization;
#endregion

/// <summary>
/// Describes a representable command for a world generator option.
/// </summary>
public class WorldGeneratorOptionDefinition : OptionDefinition {
    #region Fields
    public static StaticString Advanced = new StaticString("Advanced");
    private static readonly StaticString RegistryPathPrefix = (StaticString)"Settings/WorldGenerator";
    #endregion

    [XmlIgnore]
    public override string RegistryPath {
        get {
            // For a Name of Size, this yields "Settings/WorldGenerator/Size", keeping it apart
            // from game options of the same name.
            return WorldGeneratorOptionDefinition.RegistryPathPrefix + "/" + this.Name;
        }
    }
}
