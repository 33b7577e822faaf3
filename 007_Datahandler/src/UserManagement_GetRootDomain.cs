using System;
using System.DirectoryServices.ActiveDirectory;
using ELDANOR;
using ELDANOR.Common;

namespace UserManagement
{
    public partial class UserManagement
    {
        /// <summary>
        /// Returns the forest root domain name for DomainDNS, using that domain's service account.
        /// Throws ELDANORException when no account exists.
        /// </summary>
        public String GetRootDomain(String DomainDNS)
        {
            DomainAccount ADAccount = GetDomainAccount(DomainDNS);
            if (ADAccount != null)
            {
                return Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, ADAccount.Domain, ADAccount.Domain + @"\" + ADAccount.Username, ADAccount.Password)).Forest.RootDomain.Name;
            }
            else
            {
                throw new ELDANORException("No service account for this domain " + DomainDNS, ELDANORExceptionCode.ELDANOR_ActiveDirectory);
            }
        }
    }
}
