/*
 * Builds the main menu, stretching its five buttons on tall screens and wiring each one to an
 * activity. The results button needs a session. With Settings.AuthToken set, it routes straight by
 * Settings.Rol; otherwise it shows LoginDialogActivity and runs the same routing from its
 * OnLoginSuccess handler. OnResume refreshes the unread badge from Settings each time the fragment
 * returns.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Plugin.Settings;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class MainFragment : Fragment
    {
        TextView tvGoodAvatar;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View ret = inflater.Inflate(Resource.Layout.MenuPrincipal, null);

            View btnProgramas = ret.FindViewById(Resource.Id.btnProgramas);
            View btnNoticias = ret.FindViewById(Resource.Id.btnNoticias);
            View btnSedes = ret.FindViewById(Resource.Id.btnSedes);
            View btnResultados = ret.FindViewById(Resource.Id.btnResultados);

            View btnMomentos = ret.FindViewById(Resource.Id.btnMomentos);
            tvGoodAvatar = ret.FindViewById<TextView>(Resource.Id.tvGoodAvatar);

            DisplayMetrics metrics = Resources.DisplayMetrics;
            int heightPixels = metrics.HeightPixels; //full screen height e.g (1920x1184px)
 
            // AndroidUtils.PixelsToDp converts the full screen height, and 79 dp is taken off
            // before sizing.
            int heightDP = AndroidUtils.PixelsToDp(Activity, heightPixels) - 79;

            // Only heights over 490 dp are stretched. For example, 640 dp leaves 561, and integer
            // division gives (561 - 10) / 3 = 183 dp for each button.
            if (heightDP > 490) {
                int buttonSize = (heightDP - 10) /3;
                int buttonSizePixels = AndroidUtils.DPToPixels(Activity, buttonSize);

                // All five buttons get the same computed height in pixels.
                btnResultados.LayoutParameters.Height = buttonSizePixels;
                btnNoticias.LayoutParameters.Height = buttonSizePixels;
                btnSedes.LayoutParameters.Height = buttonSizePixels;
                btnProgramas.LayoutParameters.Height = buttonSizePixels;
                btnMomentos.LayoutParameters.Height = buttonSizePixels;
            }

            btnResultados.Click += delegate
            {
                // Role "2" opens CursosActivity and "3" shows the not-available notice; any other
                // role opens ResultsProgramsActivity.
                if (!string.IsNullOrEmpty(Settings.AuthToken))
                {
                    if (Settings.Rol == "2")
                    {
                        Activity.StartActivity(typeof(CursosActivity)); 
                    }
                    else if (Settings.Rol == "3")
                    {
                        showMessage();
                    }
                    else
                    {
                        Activity.StartActivity(typeof(ResultsProgramsActivity));
                    }

                    return;
                }

                // A new dialog is made on each tap. Its success handler repeats the routing above
                // once the role is known.
                var loginActivity = new LoginDialogActivity();

                loginActivity.OnLoginSuccess += delegate
                {
                    // Rebuilds the activity's options menu after the login.
                    Activity.InvalidateOptionsMenu();
                    if (Settings.Rol == "2")
                    {
                        Activity.StartActivity(typeof(CursosActivity));
                    }
                    else if (Settings.Rol == "3")
                    {
                        showMessage();
                    }
                    else
                    {
                        Activity.StartActivity(typeof(ResultsProgramsActivity));
                    }
                };

                // Shown through the support fragment manager under the tag "login_dialog".
                loginActivity.Show(Activity.SupportFragmentManager.BeginTransaction(), "login_dialog");

            };

            btnNoticias.Click += delegate
            {
                Activity.StartActivity(typeof(NewsActivity));
            };

            btnSedes.Click += delegate
            {
                Activity.StartActivity(typeof(SedesActivity));
            };

            btnProgramas.Click += delegate
            {
                Activity.StartActivity(typeof(ProgramasActivity));
            };

            btnMomentos.Click += delegate
            {
                Activity.StartActivity(typeof(MomentosActivity));
            };
         
            return ret;
        }

        public override void OnResume()
        {
            base.OnResume();

            // The badge is shown only for a positive unread count; back from the news it is
            // cleared.
            int totalUnread = Settings.NotificationsUnread;
            if (totalUnread > 0)
            {
                tvGoodAvatar.Text = totalUnread.ToString();
                tvGoodAvatar.Visibility = ViewStates.Visible;
            }
            else
            {
                tvGoodAvatar.Visibility = ViewStates.Gone;
            }
        }

        public void showMessage()
        {
            // Shows the same notice that LoginDialogActivity gives role "3". The button handler
            // does nothing, so tapping it only closes the dialog.
            Android.App.AlertDialog.Builder builder;
            builder = new Android.App.AlertDialog.Builder(Activity);
            builder.SetTitle("No disponible");
            builder.SetMessage("Proximamente se liberarán versiones para su rol en la institución");
            builder.SetPositiveButton("Aceptar", (sender2, args) =>
            {
                return;
            });
            builder.SetCancelable(true);
            builder.Show();
        }

        private void PushFragment(string title, Fragment fragment)
        {
            // Puts the fragment into contentFrame with a back-stack entry named after title. A
            // fragment that is already added is removed in the same transaction and added again.
            FragmentTransaction transaction = Activity.SupportFragmentManager.BeginTransaction();

            if(fragment.IsAdded)
            {
                //Segun la especificacion de Google en JellyBean y KitKat, existen mejoras en el rendimiento al
                //utilizar el metodo de la transaccion Remove seguido de un Add. Se pueden utilizar Show y Hide
                //entretanto pero existe menor rendimiento (Warning: Include the FragmentManager.EnableDebugLogging() if Show and Hide are used)
                transaction.Remove(fragment); 
            }
            
            transaction.Add(Resource.Id.contentFrame, fragment).AddToBackStack(title);

            transaction.Commit();
        }

    }
}
