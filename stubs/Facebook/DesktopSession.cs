// Stand-in for the Facebook developer toolkit's desktop session and the sign-in service behind
// it: any application key is accepted, and login and logout complete at once. A cancelled login
// (Service.LoginCancelled) returns no session.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Facebook.Schema.Enums;

namespace Facebook.Session
{
    public class DesktopSession
    {
        public DesktopSession(string applicationKey, bool inFrame, List<ExtendedPermissions> permissions)
        {
            ApplicationKey = applicationKey;
            Permissions = permissions;
        }

        public string ApplicationKey { get; private set; }
        public string ApplicationSecret { get; set; }
        public List<ExtendedPermissions> Permissions { get; private set; }
        public string SessionSecret { get; private set; }
        public bool SessionExpires { get; private set; }
        public DateTime ExpiryTime { get; private set; }

        public event EventHandler<AsyncCompletedEventArgs> LoginCompleted;
        public event EventHandler<AsyncCompletedEventArgs> LogoutCompleted;

        public void Login()
        {
            SessionSecret = Rest.Service.LoginCancelled ? null : Guid.NewGuid().ToString("N");
            SessionExpires = true;
            ExpiryTime = DateTime.Now.Add(Rest.Service.SessionLifetime);
            LoginCompleted?.Invoke(this, new AsyncCompletedEventArgs(null, false, null));
        }

        public void Logout()
        {
            SessionSecret = null;
            ExpiryTime = DateTime.Now;
            LogoutCompleted?.Invoke(this, new AsyncCompletedEventArgs(null, false, null));
        }
    }
}
