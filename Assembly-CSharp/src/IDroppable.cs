/*
 * Droppable item that is XML- and binary-serializable, with a weight, a GUI string and tooltip
 * filling for an empire.
 */
using Cyrotor.IO;
using Cyrotor.Xml.Serialization;

public interface IDroppable : IXmlSerializable, IBinarySerializable
{
    int Weight { get; }

    string ToGuiString();

    void ComputeDroppableTooltipContent(AgeTooltip tooltip, Empire empire);
}
