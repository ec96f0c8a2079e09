/*
 * Turns raised events into GUI notifications and keeps them in one list, raising
 * GuiNotificationCollectionChange on each add, remove or refresh. An event whose name has no entry
 * in GuiNotificationByEvent is ignored; otherwise the first listed notification of the mapped type
 * may take it, and only when it declines is a new one made and listed. Destroying unlists a
 * notification, closes it and releases its event. A released game clears the whole list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

namespace Cyrotor.Unity.Gui
{
	/// <summary>
	/// The notification service: each raised event whose name GuiNotificationByEvent maps to a notification
	/// type becomes a notification of that type (or joins the listed stackable one of that type).
	/// </summary>
	public class GuiNotificationManager : Manager, IGuiNotificationService
	{
		private readonly List<global::GuiNotification> guiNotifications = new List<global::GuiNotification>();

		public GuiNotificationManager()
		{
			this.GuiNotificationByEvent = new Dictionary<StaticString, Type>();
		}

		public event EventHandler<CollectionChangeEventArgs> GuiNotificationCollectionChange;

		public Dictionary<StaticString, Type> GuiNotificationByEvent { get; private set; }

		public List<global::GuiNotification> GuiNotifications
		{
			get { return this.guiNotifications; }
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddServices(this, typeof(IGuiNotificationService));
			// Run as a coroutine, so BindServices can finish before the event and game services
			// are bound, the event service first.
			this.StartCoroutine(this.BindEventAndGameServices());
		}

		public void DestroyNotification(global::GuiNotification guiNotification)
		{
			// Only a listed notification is reset and announced, so destroying one twice raises a
			// single Remove.
			if (this.guiNotifications.Remove(guiNotification))
			{
				guiNotification.Open = false;
				guiNotification.Unread = false;
				guiNotification.ReleaseEvent();
				this.OnCollectionChange(CollectionChangeAction.Remove, guiNotification);
			}
		}

		/// <summary>
		/// Removes the notifications that may be dismissed.
		/// </summary>
		public void DismissAll()
		{
			// Walks a copy because DestroyNotification removes from the list being iterated.
			foreach (global::GuiNotification guiNotification in this.guiNotifications.ToArray())
			{
				if (guiNotification.CanDismiss())
				{
					this.DestroyNotification(guiNotification);
				}
			}
		}

		public void Clear()
		{
			foreach (global::GuiNotification guiNotification in this.guiNotifications.ToArray())
			{
				this.DestroyNotification(guiNotification);
			}
		}

		public void Refresh()
		{
			// The Refresh carries no notification, unlike the one raised when a listed
			// notification takes an event.
			this.OnCollectionChange(CollectionChangeAction.Refresh, null);
		}

		protected virtual void ParseEvent(Cyrotor.Unity.Event.Event raisedEvent)
		{
			Type type;
			if (raisedEvent == null || !this.GuiNotificationByEvent.TryGetValue(raisedEvent.EventName, out type))
			{
				return;
			}

			// Only the first listed notification of exactly this type is offered the event; a
			// derived type does not match.
			global::GuiNotification stack = this.guiNotifications.Find(listed => listed.GetType() == type);
			if (stack != null && stack.AddEvent(raisedEvent))
			{
				this.OnCollectionChange(CollectionChangeAction.Refresh, stack);
				return;
			}

			// A notification whose LoadEvent returns false is dropped without being listed or
			// announced.
			global::GuiNotification guiNotification = (global::GuiNotification)Activator.CreateInstance(type);
			if (guiNotification.LoadEvent(raisedEvent))
			{
				this.guiNotifications.Add(guiNotification);
				this.OnCollectionChange(CollectionChangeAction.Add, guiNotification);
			}
		}

		/// <summary>
		/// The notifications of a game are dropped when it is released.
		/// </summary>
		protected virtual void GameService_GameChange(object sender, GameChangeEventArgs e)
		{
			if (e.Action == GameChangeAction.Releasing)
			{
				this.Clear();
			}
		}

		private IEnumerator BindEventAndGameServices()
		{
			yield return this.BindService<IEventService>(service => service.EventRaise += this.EventService_EventRaise);
			yield return this.BindService<IGameService>(service => service.GameChange += this.GameService_GameChange);
		}

		private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
		{
			this.ParseEvent(e.RaisedEvent);
		}

		private void OnCollectionChange(CollectionChangeAction action, global::GuiNotification guiNotification)
		{
			if (this.GuiNotificationCollectionChange != null)
			{
				this.GuiNotificationCollectionChange(this, new CollectionChangeEventArgs(action, guiNotification));
			}
		}
	}
}
