/*
 * Keeps a short-lived list of credentials tied to the requesting client's address and host name,
 * held in ASP.NET application state so it is shared across requests. AddAuthorizedUser records an
 * entry valid for 300 seconds, and IsAuthorized succeeds only while a matching entry is unexpired.
 * Expired entries are pruned on each add, when IsAuthorized meets one, and through CleanUp. Every
 * list access runs under one lock, and all members need a current HttpContext.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace WSObjects
{
    public static class AuthorizedUserList
    {
        private const int _iTimeOut = 300; //Value in seconds 

        /// <summary>
        /// class level holder of the list of authorized users
        /// </summary>
        private static List<AuthorizedUser> _objAuthorizedUsers;
        private static readonly object _objLock = new object();
        /// <summary>
        /// Loads the list from application state on first use, creating and storing an empty one if
        /// absent; callers reach it only inside the lock, which also guards this lazy setup.
        /// </summary>
        private static List<AuthorizedUser> AuthorizedUsers
        {
            get
            {
                if (_objAuthorizedUsers == null)
                {
                    _objAuthorizedUsers = (List<AuthorizedUser>)HttpContext.Current.Application["PIPAuthListObject"];
                    //create the list if it does not already exist
                    if (_objAuthorizedUsers == null)
                    {
                        //create the authorized users list
                        _objAuthorizedUsers = new List<AuthorizedUser>();
                        //save the list to the application state
                        HttpContext.Current.Application.Add("PIPAuthListObject", _objAuthorizedUsers);
                    }
                }

                //return the list
                return _objAuthorizedUsers;
            }
        }



        public static void AddAuthorizedUser(string UserName, string Password)
        {
            // Expiry is the add time plus 300 seconds; adding the same user again appends a second
            // entry rather than updating the first.
            AuthorizedUser objAuthorizedUser = new AuthorizedUser { UserName = UserName, Password = Password, IPAddress = System.Web.HttpContext.Current.Request.UserHostAddress, HostName = System.Web.HttpContext.Current.Request.UserHostName, ExpirationDate = DateTime.Now.AddSeconds(_iTimeOut) };
            lock (_objLock) AuthorizedUsers.Add(objAuthorizedUser);

            CleanUp();
        }

        public static bool IsAuthorized(string UserName, string Password)
        {
            bool bResult = false;

            AuthorizedUser objAuthorizedUser;
            // Find returns the first entry matching all four values, so that entry alone decides
            // the outcome.
            lock (_objLock) objAuthorizedUser = AuthorizedUsers.Find(auToFind => (auToFind.UserName == UserName && auToFind.Password == Password && auToFind.IPAddress == System.Web.HttpContext.Current.Request.UserHostAddress && auToFind.HostName == System.Web.HttpContext.Current.Request.UserHostName));
            if (objAuthorizedUser != null)
            {
                // An entry whose expiry equals the current time already fails here and is removed.
                if (objAuthorizedUser.ExpirationDate > DateTime.Now)
                {
                    bResult = true;
                }
                else
                {
                    lock (_objLock) AuthorizedUsers.Remove(objAuthorizedUser);
                }
            }

            return bResult;
        }

        public static void CleanUp()
        {
            lock (_objLock) AuthorizedUsers.RemoveAll(auToRemove => (auToRemove.ExpirationDate < DateTime.Now));
        }

        private class AuthorizedUser
        {
            public string UserName = "";
            public string Password = "";
            public string IPAddress = "";
            public string HostName = "";
            public DateTime ExpirationDate = DateTime.MinValue;
        }
    }
}
