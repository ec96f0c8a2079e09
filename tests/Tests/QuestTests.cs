using System.Collections.Generic;
using System.Linq;
using Cyrotor.Query.Xml;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Quests: the queries that quest variable definitions carry and run when a quest begins.
    /// </summary>
    public class QuestTests
    {
        [Fact]
        public void QuestVariableQuery_SelectsThroughCollectionsAndItsElementPicksOne()
        {
            Owner empire = new Owner { Cities = new List<Place> { new Place { LocalizedName = "Ardent" }, new Place { LocalizedName = "Brume" } } };
            Dictionary<string, object> variables = new Dictionary<string, object> { { "Empire", empire } };

            QuestVariableDefinition last = new QuestVariableDefinition { VarName = "Town", Query = new XmlQueryLast { XmlSerializableSource = "$Empire.Cities" } };
            object town = Assert.Single(last.Query.Execute(variables));
            Assert.Same(empire.Cities[1], town);

            QuestVariableDefinition limit = new QuestVariableDefinition { VarName = "Names", Query = new XmlQueryLimit { XmlSerializableSource = "Empire.Cities.$LocalizedName", Count = 1 } };
            Assert.Equal(new object[] { "Ardent" }, limit.Query.Execute(variables).ToArray());

            // A localization variable's source names another variable; its query reads that object's localized name.
            QuestLocalizationVariableDefinition localization = new QuestLocalizationVariableDefinition { LocalizationKey = "$TownName", XmlSerializableSource = "Town" };
            variables["Town"] = town;
            Assert.Equal(new object[] { "Brume" }, localization.Query.Execute(variables).ToArray());

            // An unknown name or a missing member selects nothing.
            Assert.Empty(new XmlQueryAny { XmlSerializableSource = "Nobody.Cities" }.Execute(variables));
            Assert.Empty(new XmlQuery { XmlSerializableSource = "Empire.Armies" }.Execute(variables));
            Assert.Contains(new XmlQueryAny { XmlSerializableSource = "Empire.Cities" }.Execute(variables).Single(), empire.Cities);
        }

        public class Owner
        {
            public List<Place> Cities { get; set; }
        }

        public class Place
        {
            public string LocalizedName { get; set; }
        }
    }
}
