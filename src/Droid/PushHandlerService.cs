/*
 * Handles the callbacks of PushSharp's push client service: it keeps the app's backend in step
 * with the current registration id and turns each incoming message into a stored copy and a system
 * notification. Registration state lives in Settings as PushClientRegistered and PushClientId.
 * Each message raises Settings.NotificationsUnread, which the notification shows as its number.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Util;
using PushSharp.Client;
using System;
using System.Text;
using Plugin.Settings;

namespace DRAROLIO.Jack.Mobile.Droid
{
    [Service]
    public class PushHandlerService : PushHandlerServiceBase
    {
        /// <summary>
        /// The sender ids come from the broadcast receiver.
        /// </summary>
        public PushHandlerService() : base(PushHandlerBroadcastReceiver.SENDER_IDS)
        { }

        protected override void OnRegistered(Context context, string registrationId)
        {
            Log.Verbose(PushHandlerBroadcastReceiver.TAG, "GCM Registered: " + registrationId);

            var apiUrl = context.Resources.GetString(Resource.String.JackClienteApiUrl);
            // The flag and the id are set only after the API call finishes without an exception,
            // so a failed registration is retried on the next OnRegistered, and a new id is sent.
            if (!Settings.PushClientRegistered || Settings.PushClientId != registrationId)
            {
                 PushNotificationsService service = new PushNotificationsService(apiUrl);
                 service.RegisterClient(registrationId).ContinueWith(t => { if (t.Exception == null) { Settings.PushClientRegistered = true; Settings.PushClientId = registrationId; } });
            }
        }

        protected override void OnUnRegistered(Context context, string registrationId)
        {
            Log.Verbose(PushHandlerBroadcastReceiver.TAG, "GCM Unregistered: " + registrationId);

            var apiUrl = context.Resources.GetString(Resource.String.JackClienteApiUrl);

            // Unregistering calls the backend only when a registration is recorded, and clears the
            // flag only after that call succeeds; the stored id is kept.
            if (Settings.PushClientRegistered)
            {
                PushNotificationsService service = new PushNotificationsService(apiUrl);
                service.UnregisterClient(registrationId).ContinueWith(t => { if (t.Exception == null) Settings.PushClientRegistered = false; });
            }
        }

        protected override void OnMessage(Context context, Intent intent)
        {
            Log.Info(PushHandlerBroadcastReceiver.TAG, "GCM Message Received!");

            var msg = new StringBuilder();

            if (intent != null && intent.Extras != null)
            {
                // Each extra is appended as one "key=value" line.
                foreach (var key in intent.Extras.KeySet())
                    msg.AppendLine(key + "=" + intent.Extras.Get(key).ToString());
            }

            //Store the message
            var prefs = GetSharedPreferences(context.PackageName, FileCreationMode.Private);
            var edit = prefs.Edit();
            edit.PutString("last_msg", msg.ToString());
            edit.Commit();
            // The counter is raised before the notification is built, so the number shown includes
            // this message.
            Settings.NotificationsUnread++;

            // Title and description come from the "title" and "description" extras; a missing
            // extra gives null.
            CreateNotification(intent.Extras.GetString("title"),intent.Extras.GetString("description"));

        }

        protected override bool OnRecoverableError(Context context, string errorId)
        {
            Log.Warn(PushHandlerBroadcastReceiver.TAG, "Recoverable Error: " + errorId);

            // The base decides whether the error is retried.
            return base.OnRecoverableError(context, errorId);
        }

        protected override void OnError(Context context, string errorId)
        {
            Log.Error(PushHandlerBroadcastReceiver.TAG, "GCM Error: " + errorId);
        }

        void CreateNotification(string title, string desc)
        {
            //Create notification
            var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;

            var builder = new NotificationCompat.Builder(this);

            // Tapping opens NewsActivity with "notification" set to true.
            var resultIntent = new Intent(this, typeof(NewsActivity));
            resultIntent.PutExtra("notification", true);

            var stackBuilder = Android.Support.V4.App.TaskStackBuilder.Create(this);

            // The "Template" string resource picks which home activity goes under the news on the
            // back stack, as it picks the home in the splash.
            Type parentActivity = Resources.GetString(Resource.String.Template) == "Main" ? typeof(MainActivity) : typeof(MainActivityAlternate);

            stackBuilder.AddNextIntent(new Intent(this, parentActivity));
            stackBuilder.AddNextIntent(resultIntent);

            // With request code 0 and UpdateCurrent, a new message updates the extras of the
            // existing pending intent instead of creating another.
            PendingIntent resultPendingIntent = stackBuilder.GetPendingIntent(0, (int)PendingIntentFlags.UpdateCurrent);

            NotificationCompat.BigTextStyle bst = new NotificationCompat.BigTextStyle();
            bst.BigText(desc);


            // The collapsed text is cut to 40 characters plus "..." (a 55-character description
            // shows 40 + 3); the full text stays in BigTextStyle. A message without a description
            // has no text.
            builder.SetContentIntent(resultPendingIntent)
            .SetAutoCancel(true)
            .SetContentTitle(title)
            .SetContentText(desc?.Length > 40 ? desc.Substring(0,40) + "..." : desc)
            .SetStyle(bst)
            .SetNumber(Settings.NotificationsUnread)
            .SetLargeIcon(BitmapFactory.DecodeResource(Resources,Resource.Mipmap.ic_launcher))
            .SetSmallIcon(Resource.Mipmap.icon)
            .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));                     

            // Id 1 is always used, so each message replaces the previous notification instead of
            // stacking; the unread count is carried by SetNumber.
            notificationManager.Notify(1, builder.Build());
        }
    }
}
