using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using ELDANOR;
using ELDANOR.Common;

namespace UserManagement
{
    public partial class UserManagement
    {
        public DirectoryEntry Connect2Domain(String Domain)
        {
            if (string.IsNullOrWhiteSpace(Domain) == true)
            {
                // With no domain given, the naming context is read anonymously from RootDSE. The
                // bind then uses the current process credentials.
                var root = new DirectoryEntry("LDAP://RootDSE", null, null, AuthenticationTypes.Anonymous);
                var dnsRoot = root.Properties["defaultNamingContext"].Value.ToString();
                root.Close();

                return new DirectoryEntry("LDAP://" + dnsRoot);
            }
            else
            {
                // Otherwise it binds with the service account stored for that domain, and throws
                // if there is none.
                DomainAccount ADAccount = GetDomainAccount(Domain);
                if (ADAccount != null)
                {
                    return new DirectoryEntry("LDAP://" + ADAccount.Domain, ADAccount.Domain + @"\" + ADAccount.Username, ADAccount.Password);
                }
                else
                {
                    throw new ELDANORException("No service account for this domain " + Domain, ELDANORExceptionCode.ELDANOR_ActiveDirectory);
                }
            }
        }
    }
}
