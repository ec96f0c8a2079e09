using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// The databases of the program, one by row type.
    /// </summary>
    /// <remarks>
    /// <see cref="Load"/> reads every file Databases/&lt;row type&gt;.xml of the data folder into the database of that
    /// row type, named by its full name (e.g. ResourceDefinition.xml, DepartmentOfIndustry+ConstructibleElement.xml,
    /// Cyrotor.Unity.Gui.GuiElement.xml).
    /// </remarks>
    public static class Databases
    {
        private static readonly Dictionary<Type, object> databases = new Dictionary<Type, object>();

        /// <summary>
        /// Gets the database of the rows of type T; if there is none, creates an empty one when create is true, else
        /// returns null.
        /// </summary>
        public static IDatabase<T> GetDatabase<T>(bool create = false)
        {
            lock (Databases.databases)
            {
                object database;
                if (!Databases.databases.TryGetValue(typeof(T), out database) && create)
                {
                    database = new Database<T>();
                    Databases.databases.Add(typeof(T), database);
                }

                return database as IDatabase<T>;
            }
        }

        /// <summary>
        /// Fills the databases from the datatable files of dataDirectory/Databases, in the order of their names.
        /// </summary>
        public static void Load(string dataDirectory)
        {
            string directory = System.IO.Path.Combine(dataDirectory, "Databases");
            MethodInfo load = typeof(Databases).GetMethod("LoadFile", BindingFlags.NonPublic | BindingFlags.Static);
            lock (Databases.databases)
            {
                foreach (string fileName in Directory.GetFiles(directory, "*.xml").OrderBy(fileName => fileName, StringComparer.Ordinal))
                {
                    string typeName = System.IO.Path.GetFileNameWithoutExtension(fileName);
                    Type rowType = Type.GetType(typeName) ?? Type.GetType(typeName + ", Assembly-CSharp");
                    if (rowType == null)
                    {
                        throw new InvalidDataException(string.Format("{0}: no row type is named {1}.", fileName, typeName));
                    }

                    load.MakeGenericMethod(rowType).Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { fileName }, null);
                }
            }
        }

        private static void AddRow<T>(T row)
        {
            ((Database<T>)Databases.GetDatabase<T>(true)).Add(row);
        }

        private static void LoadFile<T>(string fileName)
        {
            ((Database<T>)Databases.GetDatabase<T>(true)).Load(fileName);

            // A row is also a row of the database of each of its types below T: a technology of ConstructibleElement.xml
            // is found in the DepartmentOfScience.ConstructibleElement and TechnologyDefinition databases.
            MethodInfo add = typeof(Databases).GetMethod("AddRow", BindingFlags.NonPublic | BindingFlags.Static);
            foreach (T row in Databases.GetDatabase<T>().GetValues())
            {
                for (Type type = row.GetType(); type != typeof(T); type = type.BaseType)
                {
                    add.MakeGenericMethod(type).Invoke(null, new object[] { row });
                }
            }

            Diagnostics.Diagnostics.Log("[Databases] {0} holds {1} rows.", typeof(T).Name, Databases.GetDatabase<T>().GetValues().Length);
        }
    }
}
