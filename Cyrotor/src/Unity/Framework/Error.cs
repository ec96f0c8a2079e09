namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Error codes that ancillaries report with SetLastError; any code but None fails the ignition.
    /// </summary>
    public static class Error
    {
        public static class ErrorCode
        {
            public const int None = 0;

            public const int Exception = 1;
        }
    }
}
