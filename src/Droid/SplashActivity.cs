/*
 * Launcher splash screen that prepares the app and then opens the main screen chosen by the
 * Template string resource. A background work item initializes DataService from the Aplent
 * resource. For the "Alternate" template it also loads personalization data, which needs either a
 * network or stored sections, and holds the splash for at least MIN_WAIT_TIME since construction.
 * Failures reveal the container with a message, and the retry button fetches personalization again
 * asynchronously. NoHistory keeps the splash out of the back stack.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DRAROLIO.Jack.Mobile.Droid
{
    [Activity(Label = "@string/app_title",
        NoHistory = true,
        MainLauncher = true,
        ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
        WindowSoftInputMode = SoftInput.AdjustResize,
        Theme = "@style/Theme.Jack.Splash")]
    public class SplashActivity : AppCompatActivity
    {
        /// <summary>
        /// In milliseconds; a load that took 1200 ms since construction sleeps a further 1800 ms.
        /// </summary>
        const int MIN_WAIT_TIME = 3000;
        readonly Stopwatch timer;

        /// <summary>
        /// The stopwatch starts with the instance, before OnCreate, so the minimum wait counts the
        /// whole launch.
        /// </summary>
        public SplashActivity()
        {
            timer = new Stopwatch();
            timer.Start();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.layout_splash);

            var container = FindViewById(Resource.Id.container);
            var button = FindViewById<ImageView>(Resource.Id.btn_reintentar);
            var message = FindViewById<TextView>(Resource.Id.messageText);
            var progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);

            // A fresh session id is made each time the splash is created.
            Settings.IdSesion = Guid.NewGuid();
            // Retry succeeds only with a result that has at least one section. The Exception check
            // comes first because reading Result of a faulted task throws. Offline, the button and
            // progress bar are restored and the message is left as it was. No minimum wait applies
            // on this path.
            button.Click += (sender, e) =>
            {
                button.Visibility = ViewStates.Gone;
                progressBar.Visibility = ViewStates.Visible;
                if (AndroidUtils.IsNetworkAvailable(this))
                {
                    message.Text = "Cargando...";
                    JackApplication.DataService.GetPersonalizacion().ContinueWith(t =>
                    {
                        RunOnUiThread(new Action(() =>
                        {
                            if (t.Exception == null && t.Result != null && t.Result.Secciones != null && t.Result.Secciones.Count > 0)
                            {
                                JackApplication.InfoPersonalizacion = t.Result;
                                FinishedLoading();
                            }
                            else
                            {
                                button.Visibility = ViewStates.Visible;
                                progressBar.Visibility = ViewStates.Gone;
                                message.Text = "Ocurrió un error desconocido.";
                            }

                        }));
                    });
                }
                else
                {
                    button.Visibility = ViewStates.Visible;
                    progressBar.Visibility = ViewStates.Gone;
                }
                
            };

            // Runs off the UI thread because the personalization and section lookups below block;
            // UI changes are posted back with RunOnUiThread.
            ThreadPool.QueueUserWorkItem(w =>
            {
                JackApplication.Initialize(Resources.GetString(Resource.String.Aplent));
                if (Resources.GetString(Resource.String.Template) == "Alternate")
                {
                    // A stored section count above zero lets the load go ahead without a
                    // connection.
                    if (AndroidUtils.IsNetworkAvailable(this) || GetSeccionesCount() > 0)
                    {
                        JackApplication.InfoPersonalizacion = LoadPersonalizationData();
                        if (JackApplication.InfoPersonalizacion == null || JackApplication.InfoPersonalizacion.Secciones == null || JackApplication.InfoPersonalizacion.Secciones.Count == 0)
                        {
                            RunOnUiThread(new Action(() =>
                            {
                                container.Visibility = ViewStates.Visible;
                                message.Text = "Ocurrió un error desconocido.";
                            }));
                            return;
                        }
                        timer.Stop();
                        if (timer.ElapsedMilliseconds < MIN_WAIT_TIME)
                            Thread.Sleep(MIN_WAIT_TIME - (int)timer.ElapsedMilliseconds);

                        FinishedLoading();
                    }
                    else
                    {
                        RunOnUiThread(new Action(() => 
                        {
                            container.Visibility = ViewStates.Visible;
                            message.Text = "No se pudo conectar a Internet";
                        }));
                        return;
                    }
                }
                else
                {
                    // Any template other than "Alternate" skips loading and the minimum wait
                    // entirely.
                    FinishedLoading();
                    return;
                }
            });
        }

        /// <summary>
        /// Blocks the calling worker until the fetch completes; a failed fetch surfaces from Result
        /// as an AggregateException.
        /// </summary>
        private PersonalizacionAplicacion LoadPersonalizationData()
        {
            return Task.Run(async () => await JackApplication.DataService.GetPersonalizacion()).Result;
        }

        private int GetSeccionesCount()
        {
            return Task.Run(async () => await JackApplication.DataService.CountSecciones()).Result;
        }

        private void FinishedLoading()
        {
            // Only "Main" opens MainActivity; every other value, including "Alternate", opens
            // MainActivityAlternate.
            if (Resources.GetString(Resource.String.Template) == "Main")
                StartActivity(typeof(MainActivity));
            else
                StartActivity(typeof(MainActivityAlternate));
        }
    }
}
