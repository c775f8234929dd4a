using System;
using System.DirectoryServices;

namespace LorveRix.uapman
{
    enum ObjectClass
    {
        User,
        Group,
        Computer
    }

    enum ReturnType
    {
        DistinguishedName,
        ObjectGUID
    }
    /// <summary>
    /// An abstraction class for working with a bit simpler System.DirectoryServices operations
    /// </summary>
    static class ActiveDirectory
    {
        //this Function queries Active Directory for the distinguishedName or objectGUID from
        //a specified object class.
        internal static string GetObjectDistinguishedName(ObjectClass objectCls, ReturnType returnValue, string objectName, string ldapDomain)
        {
            //set up our defaults
            string strReturn = string.Empty;
            // The NetBIOS domain name is used as the LDAP server name, so it must resolve in DNS.
            string strSearchScope = "LDAP://" + ldapDomain;

            //create searcher objects for use to query AD.
            //default sub-tree for both entry and searcher.
            DirectoryEntry entry = new DirectoryEntry(strSearchScope);
            DirectorySearcher srch = new DirectorySearcher(entry) { SearchScope = SearchScope.Subtree };

            // Escaping stops a user name containing *, ( or ) from changing the filter's meaning.
            string filterValue = EscapeLdapFilterValue(objectName);

            //build an LDAP search filter based on user type.
            switch (objectCls)
            {
                case ObjectClass.User:
                    // samAccountName is unique in a domain, so FindOne returns the single matching
                    // user.
                    srch.Filter = "(&(objectClass=user)(samAccountName=" + filterValue + "))";
                    break;
                case ObjectClass.Group:
                    srch.Filter = "(&(objectClass=group)(" +
                                  "|" +
                                  "(cn=" + filterValue + ")" +
                                  "(dn=" + filterValue + ")" +
                                  "))";
                    break;
                case ObjectClass.Computer:
                    srch.Filter = "(&(objectClass=computer)(" +
                                  "|" +
                                  "(cn=" + filterValue + ")" +
                                  "(dn=" + filterValue + ")" +
                                  "))";
                    break;
                //a default case isn't required, since all objectCls values are handled above.
            }

            //Perform the actual search
            SearchResult srchResult = srch.FindOne();

            if (srchResult == null)
            {
                entry.Close();
                entry.Dispose();
                srch.Dispose();
                // A missing object surfaces as an exception, which Main turns into exit code 2.
                throw new NullReferenceException("unable to locate the distinguishedName for the object " + objectName +
                                                " in the " + ldapDomain + " domain");
            }

            //create a directory entry object to work with for our search result
            DirectoryEntry adEntry = srchResult.GetDirectoryEntry();

            //check the requested return type. strReturn is already set to string.empty
            if (returnValue.Equals(ReturnType.DistinguishedName))
            {
                strReturn = "LDAP://" + adEntry.Properties["distinguishedName"].Value;
            }

            if (returnValue.Equals(ReturnType.ObjectGUID))
            {
                strReturn = adEntry.Guid.ToString();
            }

            //cleanup
            adEntry.Close();
            adEntry.Dispose();
            entry.Close();
            entry.Dispose();
            srch.Dispose();

            //return our result
            return strReturn;
        }

        /// <summary>
        /// Gets the value of attribute from an Active Directory object and returns as byte stream.
        /// </summary>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="objectDn">The object distinguished name.</param>
        /// <returns>byte array value of the attribute provided</returns>
        internal static byte[] AttributeValuesByteStream(string attributeName, string objectDn)
        {
            DirectoryEntry entry = new DirectoryEntry(objectDn);
            // Returns null when the attribute is not set; the cast fails if the attribute is not
            // binary.
            byte[] val = (byte[])entry.Properties[attributeName].Value;
            //cleanup
            entry.Close();
            entry.Dispose();

            return val;
        }

        //escapes the characters that have a special meaning in an LDAP search filter
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null) return null;

            // Backslash is replaced first; otherwise the backslashes added by later replacements
            // would themselves be escaped again.
            return value.Replace("\\", "\\5c")
                        .Replace("*", "\\2a")
                        .Replace("(", "\\28")
                        .Replace(")", "\\29")
                        .Replace("\0", "\\00");
        }

    }
}
