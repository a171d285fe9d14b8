using System;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace DRAROLIO.Jack.Mobile.Droid
{
    /// <summary>
    /// The app's settings, kept by Plugin.Settings so they survive a restart; the token is the one
    /// RestRequestHandler sends, since the login stores it there.
    /// </summary>
    public static class Settings
    {
        const string IdSesionKey = "id_sesion";
        const string RolKey = "rol";
        const string NotificationsUnreadKey = "notifications_unread";
        const string PushClientRegisteredKey = "push_client_registered";
        const string PushClientIdKey = "push_client_id";

        public static ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }

        /// <summary>
        /// Session id sent with the evaluation calls; a new one is made on every start.
        /// </summary>
        public static Guid IdSesion
        {
            get { return AppSettings.GetValueOrDefault(IdSesionKey, Guid.Empty); }
            set { AppSettings.AddOrUpdateValue(IdSesionKey, value); }
        }

        /// <summary>
        /// Null when signed out.
        /// </summary>
        public static string AuthToken
        {
            get { return RestRequestHandler.AuthToken; }
            set { RestRequestHandler.AuthToken = value; }
        }

        /// <summary>
        /// "1" student, "2" teacher, "3" a role without screens.
        /// </summary>
        public static string Rol
        {
            get { return AppSettings.GetValueOrDefault(RolKey, (string)null); }
            set { AppSettings.AddOrUpdateValue(RolKey, value); }
        }

        /// <summary>
        /// Messages received since the news were last opened.
        /// </summary>
        public static int NotificationsUnread
        {
            get { return AppSettings.GetValueOrDefault(NotificationsUnreadKey, 0); }
            set { AppSettings.AddOrUpdateValue(NotificationsUnreadKey, value); }
        }

        public static bool PushClientRegistered
        {
            get { return AppSettings.GetValueOrDefault(PushClientRegisteredKey, false); }
            set { AppSettings.AddOrUpdateValue(PushClientRegisteredKey, value); }
        }

        /// <summary>
        /// The registration id last sent to the API.
        /// </summary>
        public static string PushClientId
        {
            get { return AppSettings.GetValueOrDefault(PushClientIdKey, (string)null); }
            set { AppSettings.AddOrUpdateValue(PushClientIdKey, value); }
        }
    }
}
