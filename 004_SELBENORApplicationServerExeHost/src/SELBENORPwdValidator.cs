/*
 * Checks a WCF user name and password with SessionMgr.Validate, and refuses a failed check by
 * throwing SecurityTokenException, which denies the request.
 */
using System.IdentityModel.Policy;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using SELBENOR.Business.Organization.TheApp;

namespace SELBENOR.ApplicationServer.ExeHost
{
    public class SELBENORPwdValidator : UserNamePasswordValidator
    {
        public override void Validate(string userName, string password)
        {
            if (!SessionMgr.Validate(userName, password))
                throw new SecurityTokenException("Kein Zugriff!");
        }
    }
}
