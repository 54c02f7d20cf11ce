namespace BraleTo.SharePoint.WeatherStation.Common
{
    using System;
    using System.Security.Principal;

    /// <summary>
    /// Runs code as the process identity: reverts the thread's impersonation until disposed.
    /// </summary>
    public sealed class Impersonation : IDisposable
    {
        private readonly WindowsImpersonationContext context;

        private Impersonation()
        {
            this.context = WindowsIdentity.Impersonate(IntPtr.Zero);
        }

        /// <summary>
        /// Reverts the thread to the process identity.
        /// </summary>
        /// <returns>The impersonation, to dispose when done.</returns>
        public static Impersonation Impersonate()
        {
            return new Impersonation();
        }

        /// <summary>
        /// Restores the thread's former identity.
        /// </summary>
        public void Dispose()
        {
            this.context.Undo();
        }
    }
}
