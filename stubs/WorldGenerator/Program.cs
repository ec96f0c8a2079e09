// Stand-in for the world generator, the separate program that the shipped game runs to make a new world. It reads the
// WorldGeneratorConfiguration XML that the game writes (World.Generate) and writes WorldGeneratorOutput.zip (a zip, as
// the game's Cyrotor.IO.Archive reads it) in the form the game's World loads: "World/WorldParameters.xml" (the size)
// and "World/Atlas.bin" (the maps and tables that WorldAtlas registers, in the layout of Atlas.Serialize and of each
// table row's Deserialize). The world is small and plain, made from the configuration's Width, Height and Seed
// properties: ocean on the edges, prairie, forest and mountains inside, land regions around seed tiles, one spawn
// location an empire (Empires/Empire), one village a region without a spawn, one deposit of each ResourceDeposit
// template (PointOfInterestTemplates) a region, a river and a ridge. A failure exits
// with code 1 and its message on the error output.
// The archive also holds the world's geometry, "World/Geometry/WorldMeshes.bin" and "World/Geometry/WorldData.bin" (GeometryMaker.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace WorldGenerator
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                if (args.Length != 1)
                {
                    throw new ArgumentException("Usage: WorldGenerator <configuration.xml>");
                }

                XElement configuration = XDocument.Load(args[0]).Root;
                Dictionary<string, string> properties = new Dictionary<string, string>();
                foreach (XElement property in configuration.Element("Properties")?.Elements() ?? Enumerable.Empty<XElement>())
                {
                    properties[property.Name.LocalName] = property.Value;
                }

                List<string> empires = (configuration.Element("Empires")?.Elements("Empire") ?? Enumerable.Empty<XElement>()).Select(empire => (string)empire.Attribute("Name")).ToList();
                string villageTemplate = null;
                List<string> depositTemplates = new List<string>();
                foreach (XElement template in configuration.Element("PointOfInterestTemplates")?.Elements() ?? Enumerable.Empty<XElement>())
                {
                    string type = template.Elements("Property").Where(property => (string)property.Attribute("Name") == "Type").Select(property => property.Value).FirstOrDefault();
                    if (type == "ResourceDeposit")
                    {
                        depositTemplates.Add((string)template.Attribute("Name"));
                    }
                    else if (type == "Village" && villageTemplate == null)
                    {
                        villageTemplate = (string)template.Attribute("Name");
                    }
                }

                WorldMaker world = new WorldMaker(
                    Program.GetInt(properties, "Width", 20),
                    Program.GetInt(properties, "Height", 16),
                    Program.GetInt(properties, "Seed", 0),
                    empires.Count,
                    properties.TryGetValue("MinorFactions", out string minorFactions) ? minorFactions.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : new string[0],
                    villageTemplate ?? "Village",
                    depositTemplates);
                world.Make();
                string outputPath = (string)configuration.Element("OutputPath");
                world.Write(outputPath);
                Console.WriteLine(string.Format("WorldGenerator: {0}x{1} world, seed {2}, {3} regions, {4} spawn locations, {5} points of interest -> {6}", world.Columns, world.Rows, world.Seed, world.RegionCount, empires.Count, world.PointOfInterestCount, outputPath));
                return 0;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("WorldGenerator: " + exception.Message);
                return 1;
            }
        }

        private static int GetInt(Dictionary<string, string> properties, string name, int defaultValue)
        {
            string text;
            if (!properties.TryGetValue(name, out text))
            {
                return defaultValue;
            }

            int value;
            if (!int.TryParse(text, out value))
            {
                throw new FormatException(string.Format("The property {0} is not a number: '{1}'.", name, text));
            }

            return value;
        }
    }
}
