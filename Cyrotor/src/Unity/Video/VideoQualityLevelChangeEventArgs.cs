using System;

namespace Cyrotor.Unity.Video
{
    /// <summary>
    /// The quality level changed from one index to another.
    /// </summary>
    public class VideoQualityLevelChangeEventArgs : EventArgs
    {
        public VideoQualityLevelChangeEventArgs(int previousQualityLevelIndex, int qualityLevelIndex)
        {
            this.PreviousQualityLevelIndex = previousQualityLevelIndex;
            this.QualityLevelIndex = qualityLevelIndex;
        }

        public int PreviousQualityLevelIndex { get; private set; }

        public int QualityLevelIndex { get; private set; }
    }
}
