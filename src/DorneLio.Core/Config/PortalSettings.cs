using System;

namespace DorneLio.Core.Config
{
    /// <summary>
    /// Where the registration portal is. Runs and tests point it elsewhere with the environment
    /// variable DORNELIO_PORTAL_URL (the portal's root address, e.g. http://127.0.0.1:5080/).
    /// </summary>
    public static class PortalSettings
    {
        public const string PortalUrlVariable = "DORNELIO_PORTAL_URL";
        public const string DefaultPortalUrl = "https://portal.example/";
        private const string RegistrationPath = "services/client/api/userguidcheck2?";

        public static string PortalUrl
        {
            get
            {
                var configured = Environment.GetEnvironmentVariable(PortalUrlVariable);
                return string.IsNullOrEmpty(configured) ? DefaultPortalUrl : configured;
            }
        }

        public static string RegistrationUrl => PortalUrl.TrimEnd('/') + "/" + RegistrationPath;
    }
}
