using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// Stands in for the GUI scene, which does not ship: one GameObject per panel class, whose references
    /// that a scene sets (toolkit fields, other components, prefabs, textures, settings classes) are filled
    /// with blank placeholders made in code, so every panel can load, show, refresh and hide.
    /// </summary>
    public static class GuiScene
    {
        /// <summary>
        /// How deep references are filled: deep enough for the sort buttons of a term list made from a prefab by the
        /// term panel that the negotiation screen holds.
        /// </summary>
        private const int MaximumDepth = 5;

        /// <summary>
        /// The toggles that the real scene puts in a table and that the panel's code reads by index: the quest screen's
        /// filters (all, current, complete, failed), each with its image and its title.
        /// </summary>
        private static readonly Dictionary<string, string[]> TableToggles = new Dictionary<string, string[]>
        {
            { "GameQuestScreen.FilterTable", new[] { "All", "Current", "Complete", "Failed" } },
        };

        /// <summary>
        /// The prefabs whose name does not tell the behaviour that the panel's code reads off its rows.
        /// </summary>
        private static readonly Dictionary<string, string> PrefabBehaviours = new Dictionary<string, string>
        {
            { "ArmyAction", "ArmyActionButton" }, { "Unit", "UnitGuiItem" }, { "Option", "AgeControlButton" },
            { "HeroLine", "AgeControlToggle" }, { "PlayerStatusLine", "FeaturePlayerStatusItem" }, { "Attribute", "FeatureItemAttribute" }, { "ResearchComplete", "TechnologyEndedLine" },
            { "PlanCircle", "AgePrimitiveArc" }, { "PlanLine", "AgePrimitiveLineRadial" }, { "PlanSlider", "AgeControlSliderRadial" }, { "PlanSliderDisabled", "AgeControlSliderRadial" },
            { "PlanSliderLine", "AgeControlSliderLineRadial" }, { "PlanEffectBreakdown", "PlanEffectBreakdownMapper" }, { "ConstructionEnded", "ConstructionCompleteLine" },
        };

        /// <summary>
        /// The components that a prefab carries beside its behaviour, and that the behaviour reads off its object: an
        /// army label's scale modifier.
        /// </summary>
        private static readonly Dictionary<string, string[]> PrefabComponents = new Dictionary<string, string[]> { { "ArmyLabel", new[] { "AgeModifierScale" } } };

        /// <summary>
        /// The panels whose arrays the real scene fills: a frame a side of the battle (the code reads [0] and [1]); the
        /// city's food, industry, science, dust and city points, each a value and a gauge.
        /// </summary>
        private static readonly Dictionary<string, int> ArrayCounts = new Dictionary<string, int> { { "BattleResolutionPanel", 2 }, { "CityInfoPanel", 5 } };

        /// <summary>
        /// The controls that the real scene puts inside another control of their panel: the console's input label is the
        /// label of its text field (the text that the field edits).
        /// </summary>
        private static readonly Dictionary<string, string> Holders = new Dictionary<string, string> { { "ConsolePanel.InputLabel", "InputTextfield" } };

        /// <summary>
        /// The toggle arrays that the real scene fills with one toggle a member of an enum (toggle i for the value i), each
        /// switching to a method of its panel: the control banner's screen toggles, one a GameScreenType.
        /// </summary>
        private static readonly Dictionary<string, string[]> EnumToggles = new Dictionary<string, string[]>
        {
            { "ControlBanner.ScreenToggles", new[] { "GameScreenType", "OnScreenToggleCB" } },
        };

        private static List<Type> behaviours;

        /// <summary>
        /// Makes the panel's object under the root, hidden, with its references filled, then wakes it.
        /// </summary>
        public static GuiPanel CreatePanel(Type panelType, Transform root, Transform prefabs)
        {
            GameObject gameObject = new GameObject(panelType.Name);
            gameObject.SetActive(false);
            gameObject.transform.parent = root;
            gameObject.AddComponent<AgeTransform>().Visible = false;
            GuiPanel panel = (GuiPanel)gameObject.AddComponent(panelType);
            GuiScene.Fill(panel, gameObject.transform, prefabs, 0);
            gameObject.SetActive(true);
            return panel;
        }

        /// <summary>
        /// Fills the empty scene references of a component or of a settings object it holds.
        /// </summary>
        public static void Fill(object target, Transform parent, Transform prefabs, int depth)
        {
            for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // A panel finds the features it keeps privately among its children: the scene made in code puts them there.
                    bool feature = typeof(GuiPanelFeature).IsAssignableFrom(field.FieldType);
                    if (field.IsInitOnly || field.IsLiteral || (!field.IsPublic && !feature && !field.IsDefined(typeof(SerializeField), false)))
                    {
                        continue;
                    }

                    object value = field.GetValue(target);
                    object filled = GuiScene.Placeholder(field.FieldType, field.Name, value, parent, prefabs, depth, type);
                    if (filled != value)
                    {
                        field.SetValue(target, filled);
                    }
                }
            }
        }

        /// <summary>
        /// Answers the engine's load of a GUI prefab by path ("Gui/.../DismissButtonPrefab"), which no asset holds here,
        /// with a blank prefab under the prefabs root, made once a path, by the rule of the prefab fields.
        /// </summary>
        public static void LoadPrefabsUnder(Transform prefabs)
        {
            Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();
            Resources.Placeholders += (path, type) =>
            {
                GameObject prefab;
                if (!path.StartsWith("Gui/", StringComparison.OrdinalIgnoreCase) || !type.IsAssignableFrom(typeof(GameObject)) || prefabs == null)
                {
                    return null;
                }

                if (!loaded.TryGetValue(path, out prefab) || prefab == null)
                {
                    prefab = GuiScene.MakePrefab(path.Substring(path.LastIndexOf('/') + 1), prefabs, 0);
                    loaded[path] = prefab;
                }

                return prefab;
            };
        }

        private static List<Type> Behaviours()
        {
            if (GuiScene.behaviours == null)
            {
                GuiScene.behaviours = new List<Type>();
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly != typeof(GuiScene).Assembly && !Array.Exists(assembly.GetReferencedAssemblies(), reference => reference.Name == typeof(GuiScene).Assembly.GetName().Name))
                    {
                        continue;
                    }

                    GuiScene.behaviours.AddRange(Array.FindAll(assembly.GetTypes(), type => !type.IsAbstract && typeof(MonoBehaviour).IsAssignableFrom(type)));
                }

                GuiScene.behaviours.Sort((left, right) => string.CompareOrdinal(left.FullName, right.FullName));
            }

            return GuiScene.behaviours;
        }

        internal static Type FindBehaviour(string typeName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(typeName, false);
                if (type != null && !type.IsAbstract && typeof(MonoBehaviour).IsAssignableFrom(type))
                {
                    return type;
                }
            }

            return null;
        }

        /// <summary>
        /// The behaviour a prefab's name names (OptionsTabToggle), else one named by its first word and ending as its
        /// rest (OptionCheckbox: OptionAttributeCheckbox), else the line or item it names (PopulationModified:
        /// PopulationModifiedLine), else the toolkit control or primitive its name ends with (DismissButton:
        /// AgeControlButton), else null.
        /// </summary>
        private static Type FindPrefabBehaviour(string name)
        {
            Type type = GuiScene.FindBehaviour(name);
            int first = GuiScene.FirstWordLength(name);
            if (type == null && first < name.Length)
            {
                type = GuiScene.Behaviours().Find(behaviour => behaviour.Name.StartsWith(name.Substring(0, first), StringComparison.Ordinal) && behaviour.Name.EndsWith(name.Substring(first), StringComparison.Ordinal) && behaviour.Name.Length > name.Length);
            }

            return type ?? GuiScene.FindBehaviour(name + "Line") ?? GuiScene.FindBehaviour(name + "Item") ?? GuiScene.FindToolkitBehaviour(name);
        }

        private static int FirstWordLength(string name)
        {
            int length = 1;
            while (length < name.Length && !char.IsUpper(name[length]))
            {
                length++;
            }

            return length;
        }

        /// <summary>
        /// The toolkit control or primitive a name ends with (DismissButton: AgeControlButton; UnitViewport:
        /// AgePrimitiveViewport), else null.
        /// </summary>
        private static Type FindToolkitBehaviour(string name)
        {
            Type type = null;
            for (int index = 1; type == null && index < name.Length; index++)
            {
                if (char.IsUpper(name[index]))
                {
                    type = GuiScene.FindBehaviour("AgeControl" + name.Substring(index)) ?? GuiScene.FindBehaviour("AgePrimitive" + name.Substring(index));
                }
            }

            return type;
        }

        /// <summary>
        /// The item behaviour of a list's owner, named after it (GuiEffectMapper: GuiEffectItem), or null (an item's own
        /// lines, QuestStepItem's RewardLinePrefab, are labels).
        /// </summary>
        private static Type FindItemBehaviour(Type owner)
        {
            if (owner == null)
            {
                return null;
            }

            int last = owner.Name.Length - 1;
            while (last > 0 && !char.IsUpper(owner.Name[last]))
            {
                last--;
            }

            Type itemType = last > 0 ? GuiScene.FindBehaviour(owner.Name.Substring(0, last) + "Item") : null;
            return itemType == owner ? null : itemType;
        }

        private static GameObject MakePrefab(string name, Transform prefabs, int depth, Type owner = null, Transform holder = null)
        {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.parent = prefabs;
            gameObject.AddComponent<AgeTransform>();
            // A prefab named after a behaviour (OptionsTabTogglePrefab) or a toolkit control (DismissButtonPrefab)
            // carries that behaviour.
            string typeName = name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - "Prefab".Length) : name;
            Type prefabType = GuiScene.FindPrefabBehaviour(GuiScene.PrefabBehaviours.ContainsKey(typeName) ? GuiScene.PrefabBehaviours[typeName] : typeName) ?? GuiScene.FindItemBehaviour(owner);
            // A prefab of a panel with subclasses (CategorySubPanelPrefab) carries the subclass named after an object
            // that holds it, up to its panel, named by its class (SalablePanel: SalablesListPanel; a screen's
            // EmpireTermOptionsPanel: TermOptionsListPanel).
            for (Transform ancestor = holder; prefabType != null && ancestor != null && !prefabType.Name.StartsWith("Age", StringComparison.Ordinal); ancestor = ancestor.parent)
            {
                GuiPanel panel = ancestor.GetComponent<GuiPanel>();
                string ancestorName = panel != null ? panel.GetType().Name : ancestor.name;
                string word = ancestorName.Substring(0, GuiScene.FirstWordLength(ancestorName));
                prefabType = GuiScene.Behaviours().Find(behaviour => behaviour.IsSubclassOf(prefabType) && behaviour.Name.StartsWith(word, StringComparison.Ordinal)) ?? prefabType;
                if (panel != null)
                {
                    break;
                }
            }

            if (prefabType == typeof(AgeTransform))
            {
                return gameObject;
            }

            if (prefabType != null)
            {
                string[] carried;
                foreach (string carriedType in GuiScene.PrefabComponents.TryGetValue(prefabType.Name, out carried) ? carried : new string[0])
                {
                    gameObject.AddComponent(GuiScene.FindBehaviour(carriedType));
                }

                Component component = gameObject.AddComponent(prefabType);
                // A panel made from the prefab starts hidden, as the scene's panels do, until it is shown.
                gameObject.GetComponent<AgeTransform>().Visible = !(component is GuiPanel);
                if (!prefabType.Name.StartsWith("Age", StringComparison.Ordinal))
                {
                    GuiScene.Fill(component, gameObject.transform, prefabs, depth + 1);
                }
            }

            if (prefabType == null || prefabType == typeof(AgeControlToggle))
            {
                // Another prefab (a console or list line) is a blank label; a toggle is labelled.
                gameObject.AddComponent<AgePrimitiveLabel>();
            }

            return gameObject;
        }

        private static object Placeholder(Type type, string name, object value, Transform parent, Transform prefabs, int depth, Type owner = null)
        {
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                string[] enumToggles;
                if (value == null && owner != null && GuiScene.EnumToggles.TryGetValue(owner.Name + "." + name, out enumToggles))
                {
                    return GuiScene.MakeEnumToggles(enumToggles[0], enumToggles[1], parent, prefabs, depth, owner);
                }

                Array array = (Array)value ?? Array.CreateInstance(elementType, (owner != null && GuiScene.ArrayCounts.ContainsKey(owner.Name)) ? GuiScene.ArrayCounts[owner.Name] : 0);
                for (int index = 0; index < array.Length; index++)
                {
                    array.SetValue(GuiScene.Placeholder(elementType, name + index, array.GetValue(index), parent, prefabs, depth, owner), index);
                }

                return array;
            }

            if (value != null && !(value is UnityEngine.Object))
            {
                if (GuiScene.IsSettings(type) && depth < GuiScene.MaximumDepth)
                {
                    GuiScene.Fill(value, parent, prefabs, depth + 1);
                }

                return value;
            }

            if ((value as UnityEngine.Object) != null || depth >= GuiScene.MaximumDepth)
            {
                return value;
            }

            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                return new Texture2D(1, 1) { name = name };
            }

            // A behaviour's AgeTransform field (an item's, NotificationItem's) is the transform of its own object.
            if (type == typeof(AgeTransform) && name == "AgeTransform" && parent.GetComponent<AgeTransform>() != null)
            {
                return parent.GetComponent<AgeTransform>();
            }

            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                bool prefab = name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase);
                if (prefab && (type == typeof(GameObject) || type == typeof(Transform)))
                {
                    GameObject prefabObject = GuiScene.MakePrefab(name, prefabs, depth, owner, parent);
                    return type == typeof(GameObject) ? (object)prefabObject : prefabObject.transform;
                }

                // A reference to a behaviour that its panel holds under that name (a sub-panels container's
                // FiltersContainer) is that behaviour; a panel's own references are not its holder's.
                bool behaviour = typeof(MonoBehaviour).IsAssignableFrom(type) && !type.Name.StartsWith("Age", StringComparison.Ordinal);
                for (Transform ancestor = (parent == null || prefab || !behaviour || parent.GetComponent<GuiPanel>() != null) ? null : parent.parent; ancestor != null; ancestor = ancestor.parent)
                {
                    for (int index = 0; index < ancestor.childCount; index++)
                    {
                        Component held = ancestor.GetChild(index).name == name ? ancestor.GetChild(index).gameObject.GetComponent(type) : null;
                        if (held != null)
                        {
                            return held;
                        }
                    }

                    if (ancestor.GetComponent<GuiPanel>() != null)
                    {
                        break;
                    }
                }

                GameObject gameObject = new GameObject(name);
                gameObject.transform.parent = prefab ? prefabs : GuiScene.Holder(owner, name, parent);
                if (type == typeof(GameObject) || type == typeof(Transform))
                {
                    gameObject.AddComponent<AgeTransform>();
                    return type == typeof(GameObject) ? (object)gameObject : gameObject.transform;
                }

                if (type.IsAbstract || !typeof(MonoBehaviour).IsAssignableFrom(type))
                {
                    return null;
                }

                if (type != typeof(AgeTransform))
                {
                    gameObject.AddComponent<AgeTransform>();
                }

                Component component = gameObject.AddComponent(type);
                // A frame that its name calls a toolkit control or primitive (UnitViewport) carries it too; a gauge
                // (PlayerStrengthGauge) is an image that its panel tints.
                Type toolkitType = type == typeof(AgeTransform) ? GuiScene.FindToolkitBehaviour(name) ?? (name.EndsWith("Gauge", StringComparison.Ordinal) ? typeof(AgePrimitiveImage) : null) : null;
                if (toolkitType != null && toolkitType != type)
                {
                    gameObject.AddComponent(toolkitType);
                }

                string[] toggles;
                if (owner != null && GuiScene.TableToggles.TryGetValue(owner.Name + "." + name, out toggles))
                {
                    foreach (string toggle in toggles)
                    {
                        Transform toggleTransform = GuiScene.AddChild(toggle + "Toggle", gameObject.transform, typeof(AgeControlToggle));
                        GuiScene.AddChild(toggle + "Img", toggleTransform, typeof(AgePrimitiveImage));
                        GuiScene.AddChild(toggle + "Title", toggleTransform, typeof(AgePrimitiveLabel));
                    }
                }

                if (!type.Name.StartsWith("Age", StringComparison.Ordinal))
                {
                    GuiScene.Fill(component, gameObject.transform, prefabs, depth + 1);
                }

                if (component is GuiPanel)
                {
                    ((AgeTransform)gameObject.GetComponent(typeof(AgeTransform))).Visible = false;
                    // A panel held by a panel of the scene (not of a prefab) takes the game with it.
                    GuiPanel holder = null;
                    Transform ancestor = parent;
                    for (; ancestor != null && ancestor != prefabs; ancestor = ancestor.parent)
                    {
                        holder = holder ?? ancestor.GetComponent<GuiPanel>();
                    }

                    if (holder != null && ancestor == null)
                    {
                        holder.AddSubPanel((GuiPanel)component);
                    }
                }

                return component;
            }

            if (GuiScene.IsSettings(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object settings = Activator.CreateInstance(type);
                GuiScene.Fill(settings, parent, prefabs, depth + 1);
                return settings;
            }

            return value;
        }

        /// <summary>
        /// The control of the panel that holds the panel's control of that name (see Holders), else the panel's object.
        /// </summary>
        private static Transform Holder(Type owner, string name, Transform parent)
        {
            string holder;
            if (owner == null || !GuiScene.Holders.TryGetValue(owner.Name + "." + name, out holder))
            {
                return parent;
            }

            for (int index = 0; index < parent.childCount; index++)
            {
                if (parent.GetChild(index).name == holder)
                {
                    return parent.GetChild(index);
                }
            }

            return parent;
        }

        /// <summary>
        /// One toggle a member of the enum named (EmpireToggle...), in its order, switching to the method of the panel.
        /// </summary>
        private static AgeControlToggle[] MakeEnumToggles(string enumName, string method, Transform parent, Transform prefabs, int depth, Type owner)
        {
            Type enumType = Array.Find(Array.ConvertAll(AppDomain.CurrentDomain.GetAssemblies(), assembly => assembly.GetType(enumName, false)), found => found != null);
            string[] names = Enum.GetNames(enumType);
            AgeControlToggle[] toggles = new AgeControlToggle[names.Length];
            for (int index = 0; index < names.Length; index++)
            {
                toggles[index] = (AgeControlToggle)GuiScene.Placeholder(typeof(AgeControlToggle), names[index] + "Toggle", null, parent, prefabs, depth, owner);
                toggles[index].OnSwitchMethod = method;
                toggles[index].OnSwitchObject = parent.gameObject;
            }

            return toggles;
        }

        private static Transform AddChild(string name, Transform parent, Type type)
        {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.parent = parent;
            gameObject.AddComponent<AgeTransform>();
            gameObject.AddComponent(type);
            return gameObject.transform;
        }

        private static bool IsSettings(Type type)
        {
            return type.IsClass && type.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly && type != typeof(string);
        }
    }
}
