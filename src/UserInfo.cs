/*
 * Holds one user's name, domain and authentication type as settable text properties, plus a public
 * hash byte array and a found flag that callers read and write directly. Both constructors start
 * domain and auth type at "Unknown", the found flag at false and the hash at null; only the user
 * name differs between them.
 */
namespace Wave.Preboot
{
    /// <summary>
    /// class to hold domain/user name up to 127 characters
    /// this does not support the DOMAIN\username, just username alone
    /// </summary>
    public class UserInfo
    {
        private string userName;
        private string domainName;
        private string authType;
        /// <summary>
        /// A public array field, so whoever assigns it and whoever reads it share the same array
        /// instance.
        /// </summary>
        public byte[] userBiosHash;
        public bool isUserFound;
        
        public UserInfo()
        {
            userName = "Unknown";
            domainName = "Unknown";
            authType = "Unknown";
            isUserFound = false;
            userBiosHash = null;
        }
        
        /// <summary>
        /// Stores initName exactly as given, with no trimming or length check.
        /// </summary>
        public UserInfo(string initName)
        {
            userName = initName;
            domainName = "Unknown";
            authType = "Unknown";
            isUserFound = false;
            userBiosHash = null;
        }

        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }

        public string DomainName
        {
            get
            {
                return domainName;
            }
            set
            {
                domainName = value;
            }
        }

        public string AuthType
        {
            get
            {
                return authType;
            }
            set
            {
                authType = value;
            }
        }
    } // UserInfo
}
