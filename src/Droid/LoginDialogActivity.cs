/*
 * Shows a login dialog whose button is enabled only while both fields are filled. A tap checks the
 * input and the network, calls AuthenticationService.Authenticate, and turns the comma-separated
 * roles it returns into Settings.Rol. Every outcome of HandleLogin goes to
 * HandleAuthenticationResult, including a thrown exception. That method shows an alert on failure
 * or dispatches on roles on success, and then hides the progress indicator. A user with both roles
 * "1" and "2" picks one from a second dialog, one with a single role gets it directly, and anyone
 * else gets role "3" and a cleared token.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Widget;
using Jack.Mobile.Shared;
using Java.Lang;
using Plugin.Settings;
using Android.Views;
using Android.Text;
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V7.App;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class LoginDialogActivity : DialogFragment
    {
        Button loginButton;
        EditText usernameField;
        EditText passwordField;
        View progressBar;

        private AuthenticationService authService;

        /// <summary>
        /// Raised only after Settings.Rol holds "1" or "2". When nothing is subscribed, the
        /// single-role path stores no role at all.
        /// </summary>
        public event EventHandler OnLoginSuccess;

        public LoginDialogActivity()
        {
            // Built once per dialog instance; the same AplentId is also passed to each
            // Authenticate call.
            authService = new AuthenticationService(JackApplication.AplentId);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // SetStyle has to run here, before the dialog and its view are created, for the style
            // to take effect.
            SetStyle((int)Android.App.DialogFragmentStyle.Normal, Resource.Style.JackDialogStyle);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View ret = inflater.Inflate(Resource.Layout.DialogoLogin, container, false);

            loginButton = ret.FindViewById<Button>(Resource.Id.btnLogin);
            usernameField = ret.FindViewById<EditText>(Resource.Id.txtUsuario);
            passwordField = ret.FindViewById<EditText>(Resource.Id.txtContrasena);
            progressBar = ret.FindViewById<View>(Resource.Id.myProgressBar);

            // The async delegate returns the UI thread while the request runs. HandleLogin catches
            // its own exceptions, so none escape the event handler.
            loginButton.Click += async delegate
            {
                await HandleLogin();
            };

            // Both fields re-run TestFields after every edit, so the button follows the current
            // pair of values.
            passwordField.AfterTextChanged += delegate
            {
                TestFields();
            };

            usernameField.AfterTextChanged += delegate
            {
                TestFields();
            };

            return ret;
        }

        private void TestFields()
        {
            string username = usernameField.Text;
            string password = passwordField.Text;
            // For example, a typed user name with an empty password leaves the button disabled.
            loginButton.Enabled = (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password));
        }

        private async Task HandleLogin()
        {
            try
            {
                // The spinner is shown first. Each return below goes through
                // HandleAuthenticationResult, which hides it again.
                ToggleProgress(true);

                string username = usernameField.Text;
                string password = passwordField.Text;

                // Checked again here because the button's state before the first edit comes from
                // the layout, not from TestFields.
                if(string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                {
                    HandleAuthenticationResult(false, "Debe especificar el nombre de usuario y contraseña.");
                    return;
                }

                if (!AndroidUtils.IsNetworkAvailable(Activity))
                {
                    HandleAuthenticationResult(false, "No se pudo conectar a Internet");
                    return;
                }

                var result = await authService.Authenticate(username, password, JackApplication.AplentId);

                // error_description is only displayed when Success is false; roles are only read
                // when it is true.
                HandleAuthenticationResult(result.Success, result.error_description, result.roles);
            }
            catch
            {
                // Any exception from the checks or the network call ends up as this one generic
                // message.
                HandleAuthenticationResult(false, "Ocurrió un error desconocido.");
                return;
            }
        }

        private void HandleAuthenticationResult(bool result, string message, string roles = null)
        {
            // The result can arrive on a continuation thread, so all view and dialog work is
            // posted to the UI thread.
            Activity.RunOnUiThread(() =>
            {
                if (result)
                {
                    // For example, roles "1,2" gives ["1","2"]. Entries are compared exactly, with
                    // no trimming.
                    var roleArr = (!string.IsNullOrEmpty(roles)) ? roles.Split(',') : null;

                    // With no roles, or neither "1" nor "2", role "3" is stored and the token
                    // cleared. The dialog stays open and OnLoginSuccess is not raised.
                    if (roleArr == null || (!(roleArr.Contains("2") || roleArr.Contains("1"))))
                    {
                        Settings.Rol = "3";
                        AndroidUtils.DisplayAlert(Activity, "No Disponible", "Próximamente se liberarán versiones para su rol en la institución");
                        Settings.AuthToken = null;
                        return;
                    }

                    Dismiss();

                    // When both roles are present, CreateRolDialog lets the user choose; it sets
                    // the role and raises OnLoginSuccess itself.
                    if (roleArr.Contains("1") && roleArr.Contains("2"))
                    {
                        CreateRolDialog().Show();
                        return;
                    }

                    if (OnLoginSuccess != null)
                    {
                        if (roleArr.Count() == 1)
                        {
                            // With one entry the whole string is stored, e.g. "2".
                            Settings.Rol = roles;
                        }
                        else
                        {
                            // Only one of "1" and "2" can be present here, since the both-roles
                            // case returned above, so the loop stores it; e.g. "2,5" stores "2".
                            foreach (var r in roleArr)
                            {
                                if (r == "2" || r == "1")
                                {
                                    Settings.Rol = r;
                                }
                            }
                        }

                        OnLoginSuccess(this, EventArgs.Empty);
                    }
                }
                else
                {          
                    AndroidUtils.DisplayAlert(Activity, "Mensaje", message);
                }
            });

            // Runs right after posting, not after the posted block, so the spinner is hidden
            // whatever that block does.
            ToggleProgress(false);
        }

        private AlertDialog CreateRolDialog()
        {
            AlertDialog.Builder dialog = new AlertDialog.Builder(Activity);

            dialog.SetTitle("Seleccione rol")
                .SetItems(new[] { "Docente", "Estudiante" }, delegate (object o, DialogClickEventArgs args)
                {
                    // Item 0 ("Docente") maps to role "2", and the other item ("Estudiante") maps
                    // to "1". The dialog cannot be cancelled, so a choice is required.
                    if (args.Which == 0)
                    {
                        Settings.Rol = "2";
                    }
                    else
                    {
                        Settings.Rol = "1";
                    }

                    if (OnLoginSuccess != null)
                    {
                        OnLoginSuccess(this, EventArgs.Empty);
                    }
                }).SetCancelable(false);

            return dialog.Create();
        }

        private void ToggleProgress(bool show)
        {
            Activity.RunOnUiThread(() =>
            {
                // The platform's short animation duration, used for both fades.
                int time = Resources.GetInteger(Android.Resource.Integer.ConfigShortAnimTime);
                // On SDK levels above 16 the views fade over that time, and visibility switches in
                // the end action, so a view leaves the layout only once it is transparent. Older
                // levels switch at once.
                if ((int)Build.VERSION.SdkInt > 16)
                {
                    loginButton.Animate()
                        .SetDuration(time)
                        .Alpha(show ? 0 : 1)
                        .WithEndAction(new Runnable(() =>
                        {
                            loginButton.Visibility = show ? ViewStates.Gone : ViewStates.Visible;
                        }));

                    progressBar.Animate()
                        .SetDuration(time)
                        .Alpha(show ? 1 : 0)
                        .WithEndAction(new Runnable(() =>
                        {
                            progressBar.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
                        }));
                }
                else
                {
                    loginButton.Visibility = show ? ViewStates.Gone : ViewStates.Visible;
                    progressBar.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
                }
            });
        }
        
    }
}
