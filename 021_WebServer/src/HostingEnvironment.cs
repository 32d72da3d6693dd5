using System;

namespace WebServer
{
    /// <summary>
    /// The services' calls of HostingEnvironment.Impersonate() resolve here, inside their own
    /// namespace: this hands on to System.Web.Hosting.HostingEnvironment.Impersonate(). Mono's
    /// System.Web doesn't implement it (it always throws NotImplementedException); there the
    /// request keeps running under the host's own account, as it does when the application isn't
    /// impersonating.
    /// </summary>
    internal static class HostingEnvironment
    {
        public static IDisposable Impersonate()
        {
            try
            {
                return System.Web.Hosting.HostingEnvironment.Impersonate();
            }
            catch (NotImplementedException)
            {
                return new NoImpersonation();
            }
        }

        private sealed class NoImpersonation : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
