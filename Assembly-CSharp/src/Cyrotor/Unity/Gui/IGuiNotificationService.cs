using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Cyrotor.Unity.Gui
{
	/// <summary>
	/// The listed notifications, and their changes (add, remove, refresh).
	/// </summary>
	public interface IGuiNotificationService
	{
		event EventHandler<CollectionChangeEventArgs> GuiNotificationCollectionChange;

		List<global::GuiNotification> GuiNotifications { get; }

		void DestroyNotification(global::GuiNotification guiNotification);

		void Refresh();
	}
}
