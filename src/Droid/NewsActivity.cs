/*
 * Notifications screen: reads whether it was opened from a notification, clears the unread
 * counter, and closes when the Home item is chosen.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace DRAROLIO.Jack.Mobile.Droid
{
    [Activity(Label = "Notificaciones", ScreenOrientation = ScreenOrientation.Portrait)]
    public class NewsActivity : BaseActivity
    {
        public bool RefreshNotification;

        protected override int LayoutResource
        {
            get { return Resource.Layout.layout_news; }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Both assignments come before base.OnCreate, so whatever it sets up already sees the
            // flag (false when the extra is absent) and a zero unread count.
            this.RefreshNotification = Intent.GetBooleanExtra("notification", false);
            Settings.NotificationsUnread = 0;
            base.OnCreate(savedInstanceState);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
