// Stand-in for the maker's sign-in service (SELBENOR.Business.Organization.TheApp.SessionMgr): a plain check
// against the user and password in the program's appSettings ("ServiceUser", "ServicePassword").
using System.Configuration;

namespace SELBENOR.Business.Organization.TheApp
{
    public static class SessionMgr
    {
        /// <summary>True when both match the configured user and password; no user configured accepts nobody.</summary>
        public static bool Validate(string userName, string password)
        {
            string user = ConfigurationManager.AppSettings["ServiceUser"];
            string pwd = ConfigurationManager.AppSettings["ServicePassword"];
            return !string.IsNullOrEmpty(user) && userName == user && password == pwd;
        }
    }
}
