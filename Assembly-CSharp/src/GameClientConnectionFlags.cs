/*
 * Combinable bit flags for a download-game request: received, acknowledged, responded and
 * complete, valued 16 to 128.
 */
using System;

[Flags]
public enum GameClientConnectionFlags
{
    Zero = 0,
    DownloadGameRequestReceived = 16,
    DownloadGameRequestAcknowledged = 32,
    DownloadGameRequestResponded = 64,
    DownloadGameRequestComplete = 128,
}
