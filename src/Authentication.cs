/*
 * Checks a user name and password against the Users table, records details of the login, and
 * returns a CMSPrincipal that wraps a CMSUser built from the matching UserSite. The password
 * overload of AuthenticateUser checks in a fixed order: the name exists, the account is active,
 * the password matches, and the user is linked to the site. On success it updates login counters,
 * saves a UserLogin row and calls Factory.SubmitChanges; a wrong password raises the failure count
 * instead. CMSPrincipal passes role checks to CMSUser, which copies the UserSite fields when it is
 * built and keeps its roles and settings in non-serialized fields.
 */
using System;
using System.Web.Security;
using System.Configuration;
using ralmeVio.CMS.Data;
using System.Linq;
using ralmeVio.DataCore;
using ralmeVio.CMS.Data.Entities;
using System.Web;
using ralmeVio.Data.Entities;
using System.Collections.Generic;
using System.Security.Principal;

namespace ralmeVio.CMS
{
    public class Authentication
    {
        /// <summary>
        /// An unknown name and an inactive account throw different messages. When exactly one row
        /// matches both name and password, the login succeeds; zero matches count as a failed
        /// attempt; more than one match throws a message asking the user to contact the
        /// administrator.
        /// </summary>
        public static CMSPrincipal AuthenticateUser(string userName, string password, int siteId)
        {
            Factory cdc = new Factory();
            int userNameCount = cdc.FactoryContext.Users.Where(u => u.UserName == userName).Count();
            if (userNameCount < 1) throw (new Exception("Invalid username or password!"));

            // The active check comes before the password check, so a locked user gets "User
            // locked!" even with the right password, and failures stop being counted once the
            // account is locked.
            int activeUserCount = cdc.FactoryContext.Users.Where(u => u.UserName == userName && u.IsActive == true).Count();
            if (activeUserCount < 1) throw (new Exception("User locked!"));

            var users = cdc.FactoryContext.Users.Where(u => u.UserName == userName && u.Password == password);
            int count = users.Count();
            if (count == 1)
            {
                User user = users.Single();

                // SingleOrDefault throws if the user has more than one active UserSite for the
                // same siteId.
                UserSite us = user.UserSites.SingleOrDefault(userSite => userSite.SiteId == siteId && userSite.IsActiveUser);

                if (us == null)
                {
                    // When siteId is zero and there is no active link, the method returns null
                    // instead of throwing.
                    if (siteId == 0) return null;
                    else
                        throw (new Exception("Invalid username or password or domain name!"));

                }
                else
                {
                    // A user who holds neither Masteradmin nor WebsitesAdmin passes only if
                    // MemberUser.GetMemberId returns a nonzero id for this UserSite; otherwise the
                    // user gets the same message as for a bad domain.
                    if (!us.IsInRole(PermissionLevel.Masteradmin) && !us.IsInRole(PermissionLevel.WebsitesAdmin) && MemberUser.GetMemberId(us.Id) == 0)
                    {
                        throw (new Exception("Invalid username or password or domain name!"));
                    }
                }
                // A successful login resets the failure counter and stamps the last login time on
                // both the user and the user-site record.
                us.User.LastLogin = System.DateTime.Now;
                us.LastLogin = System.DateTime.Now;
                us.User.FailedPasswordAttemptCount = 0;


                // These values come from HttpContext.Current, so the method must run inside an
                // HTTP request.
                us.LastIp = HttpContext.Current.Request.ServerVariables["REMOTE_HOST"];

                us.User.LastIp = HttpContext.Current.Request.ServerVariables["REMOTE_HOST"];



                // A null count starts at 1; otherwise the count goes up by one, for example 4
                // becomes 5.
                if (!us.LoginsNumber.HasValue)
                    us.LoginsNumber = 1;
                else
                {
                    int no = Convert.ToInt32(us.LoginsNumber);
                    no++;

                    us.LoginsNumber = no;
                }

                var webInfo = HttpContext.Current.Request.Browser;

                // Builds a multi-line text snapshot of the browser's capabilities, which is stored
                // in UserLogin.Browser.
                string information = "Browser Capabilities\n"
                 + "Type = " + webInfo.Type + "\n"
                 + "Name = " + webInfo.Browser + "\n"
                 + "Version = " + webInfo.Version + "\n"
                 + "Major Version = " + webInfo.MajorVersion + "\n"
                 + "Minor Version = " + webInfo.MinorVersion + "\n"
                 + "Platform = " + webInfo.Platform + "\n"
                 + "Is Beta = " + webInfo.Beta + "\n"
                 + "Is Crawler = " + webInfo.Crawler + "\n"
                 + "Is AOL = " + webInfo.AOL + "\n"
                 + "Is Win16 = " + webInfo.Win16 + "\n"
                 + "Is Win32 = " + webInfo.Win32 + "\n"
                 + "Supports Frames = " + webInfo.Frames + "\n"
                 + "Supports Tables = " + webInfo.Tables + "\n"
                 + "Supports Cookies = " + webInfo.Cookies + "\n"
                 + "Supports VBScript = " + webInfo.VBScript + "\n"
                 + "Supports JavaScript = " +
                     webInfo.EcmaScriptVersion.ToString() + "\n"
                 + "Supports Java Applets = " + webInfo.JavaApplets + "\n"
                 + "Supports ActiveX Controls = " + webInfo.ActiveXControls
                 + "\n"
                 + "Supports JavaScript Version = " +
                     webInfo["JavaScriptVersion"] + "\n";



                // Each successful login adds one audit row. SessionID needs session state to be
                // available on the current request.
                UserLogin userLogin = new UserLogin()
                {
                    UserSiteId = us.Id,
                    LoginDate = System.DateTime.Now,
                    SessionID = HttpContext.Current.Session.SessionID,
                    IP = HttpContext.Current.Request.ServerVariables["REMOTE_HOST"],
                    UserAgent = HttpContext.Current.Request.UserAgent,
                    Browser = information
                };

                UserLogin.Save(userLogin);
                // All the changes above are submitted here; a throw earlier in the method skips
                // this submit.
                Factory.SubmitChanges();

                return new CMSPrincipal(new CMSUser(us));
            }
            else if (count == 0)
            {
                // Single finds the user because the name was shown to exist above; it throws if
                // several users share the name.
                User user = cdc.FactoryContext.Users.Where(u => u.UserName == userName).Single();
                user.FailedPasswordAttemptCount = user.FailedPasswordAttemptCount + 1;

                // The limit is read from appSettings on every failure, and int.Parse throws if the
                // key is missing or not numeric. With a limit of 3, the third wrong password
                // deactivates the account, and later attempts get "User locked!".
                if (user.FailedPasswordAttemptCount >=
                    int.Parse(ConfigurationManager.AppSettings["MaxFailedPasswordAnswerAttemptCount"]))
                {
                    user.IsActive = false;
                    user.LastLockoutDate = DateTime.Now;
                }

                // The new failure count is saved before the generic error is thrown.
                Factory.SubmitChanges();
                throw (new Exception("Invalid username or password!"));
            }
            else
                throw (new Exception("Invalid username or password!Contact Administrator!"));
        }
        /// <summary>
        /// Rebuilds a principal from a UserSite id alone. It returns null when no UserSite with
        /// that id belongs to an active user, and it does not check IsActiveUser or change any
        /// login data.
        /// </summary>
        public static CMSPrincipal AuthenticateUser(int userSiteId)
        {
            Factory cdc = new Factory();

            var users = cdc.FactoryContext.UserSites.Where(u => u.Id == userSiteId && u.User.IsActive);
            bool hasUser = users.Any();
            if (!hasUser) return null;
            return new CMSPrincipal(new CMSUser(users.Single()));
        }
    }
    [Serializable]
    public class CMSPrincipal : IPrincipal
    {
        private CMSUser currentUser;

        public CMSPrincipal(CMSUser user)
        {
            currentUser = user;
        }

        public CMSUser CurrentUser
        {
            get { return this.currentUser; }
        }
        #region IPrincipal Members

        public IIdentity Identity
        {
            get { return this.currentUser; }
        }

        public bool IsInRole(string role)
        {
            // Only strings that match a PermissionLevel member name are accepted,
            // case-sensitively; any other string returns false instead of throwing.
            if (Enum.IsDefined(typeof(PermissionLevel), role))
                return this.IsInRole((PermissionLevel)Enum.Parse(typeof(PermissionLevel), role));
            else
                return false;
        }

        public bool IsInRole(PermissionLevel role)
        {
            return this.currentUser.IsInRole(role);
        }
        #endregion
    }
    [Serializable]
    public class CMSUser : System.Security.Principal.IIdentity
    {
        private bool isAuthenticated;

        public CMSUser(UserSite user)
        {
            // InitializeUser reads user.User and user.UserSettings, so both must be reachable from
            // the UserSite passed in.
            InitializeUser(user);
            this.isAuthenticated = true;
        }

        private void InitializeUser(UserSite user)
        {
            this.Id = user.Id;
            this.UserId = user.User.Id;
            this.UserName = user.User.UserName;
            this.FirstName = user.User.FirstName;
            this.LastName = user.User.LastName;
            this.SiteUserRoles = user.SiteUserRoles;
            this.SiteId = user.SiteId;
            this.Email = user.User.Email;
            this.UserSettings = user.UserSettings.ToList();
        }

        /// <summary>
        /// Fields marked NonSerialized are null after deserialization, so IsInRole and Setting fail
        /// until ReinitializeRolesAndSettings reloads them using Id.
        /// </summary>
        [NonSerialized]
        public List<Role> SiteUserRoles;


        [NonSerialized]
        public List<UserSetting> UserSettings;

        public void ReinitializeRolesAndSettings()
        {
            this.SiteUserRoles = UserSite.ListUserRoles(this.Id);
            this.UserSettings = UserSite.ListUserSettings(Id);
        }
        #region IIdentity Members

        public string AuthenticationType
        {
            get { return "CMSAuthentication"; }
        }

        public bool IsAuthenticated
        {
            get { return this.isAuthenticated; }
            internal set { this.isAuthenticated = value; }
        }

        public string Name
        {
            // Name is the UserSite Id as text, for example "42", not the login name; it is empty
            // once IsAuthenticated is set to false.
            get { return (this.IsAuthenticated ? string.Format("{0}", this.Id) : ""); }
        }
        #endregion
        public int Id { get; private set; }
        public int UserId { get; private set; }
        public int SiteId { get; private set; }
        public string UserName { get; private set; }
        public string Email { get; private set; }
        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        /// <summary>
        /// If LastName is null, the result is the first name followed by a trailing space.
        /// </summary>
        public string FullName { get { return string.Format("{0} {1}", this.FirstName, this.LastName); } }

        public string Setting(string keyName)
        {
            return this.UserSettings.Key(keyName);
        }

        public bool IsInRole(PermissionLevel role)
        {
            // Returns true when any role in SiteUserRoles has the requested level.
            if (SiteUserRoles.Where(ur => ur.PermissionLevel == role).Count() > 0) return true;
            return false;
        }


    }
}
