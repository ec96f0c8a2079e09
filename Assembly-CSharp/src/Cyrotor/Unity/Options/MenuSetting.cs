using System.Collections.Generic;
using UnityEngine;

namespace Cyrotor.Unity.Options
{
	/// <summary>
	/// One row of a settings group of the game's or world generator's options: a drop list of the option's items. The
	/// item chosen is kept in the registry under the option's RegistryPath (Settings/Game/&lt;name&gt;,
	/// Settings/WorldGenerator/&lt;name&gt;) and sent to the client as KeyValuePair(option name, item name).
	/// </summary>
	public class MenuSetting : MonoBehaviour
	{
		public AgePrimitiveLabel Title;

		public AgeControlDropList DropList;

		private GameObject client;

		private string method;

		public OptionDefinition OptionDefinition { get; private set; }

		public void InitializeContent(OptionDefinition optionDefinition, GameObject client, string method)
		{
			this.OptionDefinition = optionDefinition;
			this.client = client;
			this.method = method;
			this.Title.Text = "%" + optionDefinition.Name + "Title";
			OptionDefinition.ItemDefinition[] items = optionDefinition.ItemDefinitions ?? new OptionDefinition.ItemDefinition[0];
			this.DropList.ItemTable = new string[items.Length];
			this.DropList.TooltipTable = new string[items.Length];
			for (int index = 0; index < items.Length; index++)
			{
				this.DropList.ItemTable[index] = "%" + optionDefinition.Name + items[index].Name + "Title";
				this.DropList.TooltipTable[index] = "%" + optionDefinition.Name + items[index].Name + "Description";
			}

			this.DropList.OnSelectionObject = this.gameObject;
			this.DropList.OnSelectionMethod = "OnDropListSelectionCB";
			this.RefreshContent(new Dictionary<string, string>());
		}

		/// <summary>
		/// Shows the item that the session's lobby data names, else the registry's, else the default.
		/// </summary>
		public void RefreshContent(Cyrotor.Unity.Session.Session session)
		{
			string itemName = (session != null) ? session.GetLobbyData<string>(this.OptionDefinition.Name, null) : null;
			this.Select(itemName);
		}

		/// <summary>
		/// Shows the item that the pairs name for the option, else the registry's, else the default.
		/// </summary>
		public void RefreshContent(Dictionary<string, string> keyValuePairs)
		{
			string itemName;
			keyValuePairs.TryGetValue(this.OptionDefinition.Name, out itemName);
			this.Select(itemName);
		}

		private void Select(string itemName)
		{
			if (string.IsNullOrEmpty(itemName))
			{
				itemName = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(this.OptionDefinition.RegistryPath, null);
			}

			OptionDefinition.ItemDefinition[] items = this.OptionDefinition.ItemDefinitions ?? new OptionDefinition.ItemDefinition[0];
			int index = System.Array.FindIndex(items, item => item.Name == itemName);
			if (index < 0 && this.OptionDefinition.Default != null)
			{
				index = System.Array.IndexOf(items, this.OptionDefinition.Default);
			}

			this.DropList.SelectedItem = System.Math.Max(index, 0);
		}

		private void OnDropListSelectionCB(GameObject gameObject)
		{
			OptionDefinition.ItemDefinition item = this.OptionDefinition.ItemDefinitions[this.DropList.SelectedItem];
			Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(this.OptionDefinition.RegistryPath, item.Name);
			if (this.client != null && !string.IsNullOrEmpty(this.method))
			{
				this.client.SendMessage(this.method, new KeyValuePair<string, string>(this.OptionDefinition.Name, item.Name), SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
