namespace PrireNia.Common.Services.Ipc
{
    /// <summary>
    /// Names of the resync commands the service sends to the dashboard.
    /// </summary>
    public static class NamedPipeConstants
    {
        public const string ResyncStartedCmdName = "ResyncStarted";
        public const string ResyncProgressChangedCmdName = "ResyncProgressChanged";
        public const string ResyncErrorOccuredCmdName = "ResyncErrorOccured";
        public const string ResyncFinishedCmdName = "ResyncFinished";
    }
}
