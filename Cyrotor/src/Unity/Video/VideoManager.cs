using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.Video
{
    /// <summary>
    /// Keeps the video settings: the quality level (its index 0-5 among the engine's levels, raising QualityChange
    /// when it changes) and the window mode, read from and written to the registry under Settings/Video.
    /// </summary>
    public class VideoManager : Manager
    {
        public const string QualityLevelIndexRegistryPath = "Settings/Video/QualityLevelIndex";

        public const string FullScreenRegistryPath = "Settings/Video/FullScreen";

        private bool fullScreen;

        public event EventHandler<VideoQualityLevelChangeEventArgs> QualityChange;

        public int QualityLevelIndex
        {
            get
            {
                return QualitySettings.GetQualityLevel();
            }

            set
            {
                int previous = QualitySettings.GetQualityLevel();
                QualitySettings.SetQualityLevel(value);
                Framework.Application.Registry.SetValue<int>(VideoManager.QualityLevelIndexRegistryPath, QualitySettings.GetQualityLevel());
                if (previous != QualitySettings.GetQualityLevel() && this.QualityChange != null)
                {
                    this.QualityChange(this, new VideoQualityLevelChangeEventArgs(previous, QualitySettings.GetQualityLevel()));
                }
            }
        }

        /// <summary>
        /// Gets or sets the quality level by its name; an unknown name changes nothing.
        /// </summary>
        public string QualityLevel
        {
            get
            {
                return QualitySettings.names[this.QualityLevelIndex];
            }

            set
            {
                int index = Array.IndexOf(QualitySettings.names, value);
                if (index >= 0)
                {
                    this.QualityLevelIndex = index;
                }
            }
        }

        /// <summary>
        /// Gets or sets the window mode, applied by <see cref="ChangeDisplaySettings"/>.
        /// </summary>
        public bool FullScreen
        {
            get
            {
                return this.fullScreen;
            }

            set
            {
                this.fullScreen = value;
                Framework.Application.Registry.SetValue<bool>(VideoManager.FullScreenRegistryPath, value);
            }
        }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            yield return this.BindVideoSettingsService();
        }

        public void ChangeDisplaySettings()
        {
            Screen.SetResolution(Screen.width, Screen.height, this.fullScreen);
        }

        /// <summary>
        /// Reads the saved settings and applies them.
        /// </summary>
        protected virtual IEnumerator BindVideoSettingsService()
        {
            QualitySettings.SetQualityLevel(Framework.Application.Registry.GetValue<int>(VideoManager.QualityLevelIndexRegistryPath, QualitySettings.GetQualityLevel()));
            this.fullScreen = Framework.Application.Registry.GetValue<bool>(VideoManager.FullScreenRegistryPath, Screen.fullScreen);
            this.ChangeDisplaySettings();
            yield break;
        }
    }
}
