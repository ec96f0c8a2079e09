using System;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// A notification made from a raised event: listed by the notification service, opened in the panel of
    /// GuiNotificationPanelType, shown with the GUI element of its name.
    /// </summary>
    public class GuiNotification
    {
        public static readonly StaticString OnLoadEvent = "OnLoadEvent";
        public static readonly StaticString OnShow = "OnShow";
        public static readonly StaticString OnFirstShow = "OnFirstShow";
        public static readonly StaticString OnHide = "OnHide";

        public bool autoshow;

        private bool open;

        private bool visible = true;

        public GuiNotification()
        {
            this.Unread = true;
            this.Priority = GuiNotificationPriority.Low;
        }

        public event EventHandler OpenChange;

        public event EventHandler VisibleChange;

        /// <summary>
        /// How urgent a notification is; the list's names (Informative, Warning, Urgent) are the same levels.
        /// </summary>
        public enum GuiNotificationPriority
        {
            Low,
            Informative = Low,
            Medium,
            Warning = Medium,
            High,
            Urgent = High,
        }

        public Cyrotor.Unity.Event.Event RaisedEvent { get; protected set; }

        public Type GuiNotificationPanelType { get; set; }

        public GuiNotificationPriority Priority { get; set; }

        public bool Autoshow
        {
            get { return this.autoshow; }
        }

        public bool Unread { get; set; }

        public bool Open
        {
            get
            {
                return this.open;
            }

            set
            {
                if (this.open != value)
                {
                    this.open = value;
                    if (this.OpenChange != null)
                    {
                        this.OpenChange(this, EventArgs.Empty);
                    }
                }
            }
        }

        public bool Visible
        {
            get
            {
                return this.visible;
            }

            set
            {
                if (this.visible != value)
                {
                    this.visible = value;
                    if (this.VisibleChange != null)
                    {
                        this.VisibleChange(this, EventArgs.Empty);
                    }
                }
            }
        }

        protected IGuiService GuiService
        {
            get { return Services.GetService<IGuiService>(); }
        }

        /// <summary>
        /// Takes the raised event; false when this notification does not show it.
        /// </summary>
        public virtual bool LoadEvent(Cyrotor.Unity.Event.Event raisedEvent)
        {
            this.RaisedEvent = raisedEvent;
            return true;
        }

        /// <summary>
        /// Takes a later event of the same kind into this notification; only a stackable one does.
        /// </summary>
        public virtual bool AddEvent(Cyrotor.Unity.Event.Event raisedEvent)
        {
            return false;
        }

        public virtual void ReleaseEvent()
        {
            this.RaisedEvent = null;
        }

        /// <summary>
        /// The GUI element (title, icon, sounds) of the notification: named after its class.
        /// </summary>
        public virtual string GetGuiElementName()
        {
            return this.GetType().Name;
        }

        public virtual string FormatDescription(string baseFormat, IGuiService guiService)
        {
            return baseFormat;
        }

        /// <summary>
        /// Whether the turn may end while this notification is listed.
        /// </summary>
        public virtual bool CanProcessEndTurn()
        {
            return true;
        }

        public virtual bool CanDismiss()
        {
            return true;
        }

        /// <summary>
        /// A click on the notification's row: shows its panel with the notification and the row.
        /// </summary>
        public virtual void OnItemClick(object item)
        {
            this.Unread = false;
            IGuiService guiService = this.GuiService;
            if (this.GuiNotificationPanelType != null && guiService != null)
            {
                guiService.Show(this.GuiNotificationPanelType, this, item);
            }
        }
    }
}
