/*
 * Holds one quest reward: a localization key, a step number, a hidden flag and a list of
 * droppables, with binary save/load and a display string. Serialize writes the key, the step, a
 * count, then for each droppable its full type name followed by its own data. Deserialize reads
 * the same sequence and rebuilds each droppable from its type name. Hidden is neither written nor
 * read.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Cyrotor;
using Cyrotor.IO;

public class QuestReward : IBinarySerializable
{
    public static StaticString HidenRewardsLocalizationKey = "%HiddenRewards";

    public QuestReward()
    {
        this.LocalizationKey = string.Empty;
    }

    public int StepNumber { get; set; }
    public bool Hidden { get; set; }

    public IDroppable[] Droppables { get; set; }

    public string LocalizationKey { get; set; }

    public void Deserialize(BinaryReader reader)
    {
        this.LocalizationKey = reader.ReadString();
        this.StepNumber = reader.ReadInt32();
        // The count is followed by one type-name string and one data block per droppable, matching
        // the loop in Serialize.
        int droppableCount = reader.ReadInt32();
        this.Droppables = new IDroppable[droppableCount];
        for (int i = 0; i < droppableCount; i++)
        {
            string typeName = reader.ReadString();
            try
            {
                Type type = Type.GetType(typeName);
                // A type name that does not resolve, or that resolves to something that is not an
                // IDroppable, is reported as invalid data.
                if (type != null)
                {
                    // No constructor runs here, so field initializers are skipped and the
                    // droppable's own Deserialize must set all of its state.
                    object uninitializedObject = FormatterServices.GetUninitializedObject(type);
                    IDroppable droppable = uninitializedObject as IDroppable;
                    if (droppable != null)
                    {
                        ((IBinarySerializable)droppable).Deserialize(reader);
                        this.Droppables[i] = droppable;
                    }
                }
                if (this.Droppables[i] == null)
                {
                    throw new InvalidDataException("Unknown droppable type.");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

    public void Serialize(BinaryWriter writer)
    {
        writer.Write(this.LocalizationKey ?? string.Empty);
        writer.Write(this.StepNumber);
        if (this.Droppables != null)
        {
            int count = 0;
            for (int i = 0; i < this.Droppables.Length; i++)
            {
                if (this.Droppables[i] != null)
                {
                    count++;
                }
            }
            writer.Write(count);
            for (int i = 0; i < this.Droppables.Length; i++)
            {
                if (this.Droppables[i] == null)
                {
                    continue;
                }
                writer.Write(this.Droppables[i].GetType().FullName);
                ((IBinarySerializable)this.Droppables[i]).Serialize(writer);
            }
        }
        else
        {
            // A null array is written as a count of zero, so it loads back as an empty array
            // rather than null.
            writer.Write(0);
        }
    }

    public string ToGuiString(string separator = "\n")
    {
        // A non-empty key replaces the droppable text entirely.
        if (!string.IsNullOrEmpty(this.LocalizationKey))
        {
            return AgeLocalizer.Instance.LocalizeString(this.LocalizationKey);
        }
        if (this.Droppables == null)
        {
            return string.Empty;
        }
        string guiString = string.Empty;
        int index = 0;
        while (index < this.Droppables.Length)
        {
            IDroppable droppable = this.Droppables[index];
            if (droppable != null)
            {
                // The separator goes only between non-null entries: droppables that render as A,
                // null, B give "A\nB".
                if (!string.IsNullOrEmpty(guiString) && !string.IsNullOrEmpty(separator))
                {
                    guiString += separator;
                }
                guiString += droppable.ToGuiString();
            }
            index += 1;
        }
        return guiString;
    }
}
