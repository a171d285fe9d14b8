/*
 * Builds the alternate home screen: it sets up the toolbar and a banner ad, then applies the
 * optional personalization from JackApplication.InfoPersonalizacion, which supplies the title
 * colour, the header image and the section cards. Each section is matched by its code, "01" to
 * "05", and only a listed code makes its card frame visible and attaches a click handler that
 * opens that section's screen. As the app bar collapses, OnOffsetChanged fades the icon container
 * and shows the toolbar logo, which OnCreate starts hidden. The options menu offers login or
 * logout depending on Settings.AuthToken, and both paths finish this activity and start a home
 * activity again.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using System;
using Android.Content;
using Android.Gms.Ads;

namespace DRAROLIO.Jack.Mobile.Droid
{
    [Activity(Label = "@string/app_title", LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivityAlternate : BaseActivity, AppBarLayout.IOnOffsetChangedListener
    {
        /// <summary>
        /// Kept as fields because OnOffsetChanged reads appBar and iconContainer long after
        /// OnCreate has returned.
        /// </summary>
        AppBarLayout appBar;
        ImageView icon;
        LinearLayout iconContainer;
        NestedScrollView nestedScroll;

        protected override int LayoutResource => Resource.Layout.MainAlt;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Runs before the view lookups and action bar calls below, which need the activity's
            // layout and support action bar to be in place.
            base.OnCreate(savedInstanceState);
           
            // As the home screen it shows no up arrow; the banner mipmap is shown as the action
            // bar icon instead.
            SupportActionBar.SetDisplayHomeAsUpEnabled(false);
            SupportActionBar.SetHomeButtonEnabled(false);
            SupportActionBar.SetDisplayUseLogoEnabled(true);
            SupportActionBar.SetIcon(Resource.Mipmap.ic_banner);

            var collapsingToolbar = FindViewById<CollapsingToolbarLayout>(Resource.Id.collapsing_toolbar_layout);
            var headerImage = FindViewById<ImageView>(Resource.Id.header_image);
            var defaultTextView = FindViewById<TextView>(Resource.Id.defaultTextView);
            nestedScroll = FindViewById<NestedScrollView>(Resource.Id.nestedScrollView);

            appBar = FindViewById<AppBarLayout>(Resource.Id.appBar);
            icon = FindViewById<ImageView>(Resource.Id.icon);
            iconContainer = FindViewById<LinearLayout>(Resource.Id.iconContainer);

            var noticiesFrame = FindViewById<View>(Resource.Id.noticiesFrame);
            var callusFrame = FindViewById<View>(Resource.Id.callusFrame);
            var emailusFrame = FindViewById<View>(Resource.Id.emailusFrame);
            var sedeusFrame = FindViewById<View>(Resource.Id.sedesFrame);
            var aboutusFrame = FindViewById<View>(Resource.Id.aboutFrame);

            var aboutusTitle = FindViewById<TextView>(Resource.Id.aboutusTitle);
            var sedeusTitle = FindViewById<TextView>(Resource.Id.sedesTitle);

            // A banner ad request is built, with a test device registered, and loaded once each
            // time the activity is created.
            var adView = FindViewById<AdView>(Resource.Id.adViewHome);
            var adRequest = new AdRequest.Builder().AddTestDevice("TEST_DEVICE_ID").Build();
            adView.LoadAd(adRequest);

           
            // The logo starts fully transparent, and OnOffsetChanged makes it opaque only once the
            // app bar is almost fully collapsed.
            Toolbar.Logo.Alpha = 0; 

            // The title is set on both the action bar and the collapsing toolbar, because the
            // collapsing toolbar draws its own title over the header.
            SupportActionBar.Title = Resources.GetString(Resource.String.app_title);
            collapsingToolbar.SetTitle(Resources.GetString(Resource.String.app_title));

            // Expands with animation, so the screen opens with the header image and section icons
            // visible.
            appBar.SetExpanded(true, true);

            // Without personalization only the layout defaults and the About link are set up.
            if (JackApplication.InfoPersonalizacion != null)
            {
                if (!string.IsNullOrEmpty(JackApplication.InfoPersonalizacion.ColorTitulo))
                {
                    // Color.ParseColor accepts forms such as "#RRGGBB" and throws on a value it
                    // cannot parse.
                    defaultTextView.SetTextColor(Color.ParseColor(JackApplication.InfoPersonalizacion.ColorTitulo));
                }

                if (!string.IsNullOrEmpty(JackApplication.InfoPersonalizacion.ImagenEncabezado))
                {
                    // The URL is escaped so characters such as spaces can be loaded; the image is
                    // resized to the screen width by 256 dp and center-cropped, so it fills the
                    // header without being stretched.
                    JackApplication.PicassoInstance.Load(Uri.EscapeUriString(JackApplication.InfoPersonalizacion.ImagenEncabezado))
                    .Resize(Resources.DisplayMetrics.WidthPixels, AndroidUtils.DPToPixels(this,256))
                    .CenterCrop().Into(headerImage);
                }

                // A null or empty list leaves every section frame with the visibility the layout
                // gives it.
                var secciones = JackApplication.InfoPersonalizacion.Secciones;
                if (secciones != null && secciones.Count > 0)
                {
                    // One square pixel size is shared by every section icon.
                    int sectionImgSize = AndroidUtils.DPToPixels(this, 80);

                    foreach (var sec in secciones)
                    {
                        // Each code fills its own fixed set of views; unknown codes are skipped.
                        // If a code appears twice, its views are overwritten by the later entry
                        // and a second Click handler is added, so one tap starts the screen twice.
                        if (sec.Codigo == "01") //Noticias
                        {
                            var noticiesFrameSec = FindViewById<View>(Resource.Id.noticiesFrameSec);
                            var desc00 = FindViewById<TextView>(Resource.Id.desc00);
                            var title00 = FindViewById<TextView>(Resource.Id.title00);
                            var icon00 = FindViewById<ImageView>(Resource.Id.icon00);

                            noticiesFrameSec.Visibility = ViewStates.Visible;

                            // The title falls back to TituloOriginal and then to an empty string,
                            // so a section with neither still shows an empty title.
                            title00.Text = sec.Titulo ?? sec.TituloOriginal ?? "";
                            desc00.Text = sec.Descripcion ?? "";
                            if (!string.IsNullOrEmpty(sec.Icono))
                            {
                                JackApplication.PicassoInstance.Load(Uri.EscapeUriString(sec.Icono))
                                .Resize(sectionImgSize, sectionImgSize)
                                .Into(icon00);
                            }

                            noticiesFrameSec.Click += (sender, e) =>
                            {
                                StartActivity(typeof(ProgramasActivity));
                            };
                        }
                        else if (sec.Codigo == "02") //Sede
                        {
                            var sedeFrameSec = FindViewById<View>(Resource.Id.sedesFrameSec);
                            var desc01 = FindViewById<TextView>(Resource.Id.desc01);
                            var title01 = FindViewById<TextView>(Resource.Id.title01);
                            var icon01 = FindViewById<ImageView>(Resource.Id.icon01);

                            sedeFrameSec.Visibility = ViewStates.Visible;

                            title01.Text = sec.Titulo ?? sec.TituloOriginal ?? "";
                            desc01.Text = sec.Descripcion ?? "";
                            if (!string.IsNullOrEmpty(sec.Icono))
                            {
                                JackApplication.PicassoInstance.Load(Uri.EscapeUriString(sec.Icono))
                                .Resize(sectionImgSize, sectionImgSize)
                                .Into(icon01);
                            }

                            sedeFrameSec.Click += (sender, e) =>
                            {
                                StartActivity(typeof(SedesActivity));
                            };
                        }
                        else if (sec.Codigo == "03") //Resultados
                        {

                            var resultsFrameSec = FindViewById<View>(Resource.Id.resultsFrameSec);
                            var desc02 = FindViewById<TextView>(Resource.Id.desc02);
                            var title02 = FindViewById<TextView>(Resource.Id.title02);
                            var icon02 = FindViewById<ImageView>(Resource.Id.icon02);

                            resultsFrameSec.Visibility = ViewStates.Visible;

                            title02.Text = sec.Titulo ?? sec.TituloOriginal ?? "";
                            desc02.Text = sec.Descripcion ?? "";
                            if (!string.IsNullOrEmpty(sec.Icono))
                            {
                                JackApplication.PicassoInstance.Load(Uri.EscapeUriString(sec.Icono))
                                .Resize(sectionImgSize, sectionImgSize)
                                .Into(icon02);
                            }

                            // Results need a session: without an auth token the login dialog is
                            // shown first, and the role then decides where the tap leads.
                            resultsFrameSec.Click += (sender, e) =>
                            {
                                if (string.IsNullOrEmpty(Settings.AuthToken))
                                {
                                    LoginDialogActivity login = new LoginDialogActivity();
                                    login.OnLoginSuccess += (lsender, le) =>
                                    {
                                        // Rebuilds the options menu so that it offers logout now
                                        // that a token exists.
                                        this.InvalidateOptionsMenu();
                                        // Rol "2" opens CursosActivity, "3" shows the
                                        // not-available message, and any other value, including
                                        // null, opens ResultsProgramsActivity.
                                        if (Settings.Rol == "2")
                                        {
                                            StartActivity(typeof(CursosActivity));
                                        }
                                        else if (Settings.Rol == "3")
                                        {
                                            showMessage();
                                        }
                                        else
                                        {
                                            StartActivity(typeof(ResultsProgramsActivity));
                                        }
                                        
                                    };
                                    login.Show(this.SupportFragmentManager.BeginTransaction(), "login_dialog");
                                }
                                else
                                {
                                    // The same role dispatch as after a login; any change to the
                                    // role rules must be made in both places.
                                    if (Settings.Rol == "2")
                                    {
                                        StartActivity(typeof(CursosActivity));
                                    }
                                    else if (Settings.Rol == "3")
                                    {
                                        showMessage();
                                    }
                                    else
                                    {
                                        StartActivity(typeof(ResultsProgramsActivity));
                                    }
                                   
                                }
                            };
                        }
                        else if (sec.Codigo == "04") //Eventos
                        {
                            var eventsFrameSec = FindViewById<View>(Resource.Id.eventsFrameSec);
                            var desc03 = FindViewById<TextView>(Resource.Id.desc03);
                            var title03 = FindViewById<TextView>(Resource.Id.title03);
                            var icon03 = FindViewById<ImageView>(Resource.Id.icon03);

                            eventsFrameSec.Visibility = ViewStates.Visible;

                            title03.Text = sec.Titulo ?? sec.TituloOriginal ?? "";
                            desc03.Text = sec.Descripcion ?? "";
                            if (!string.IsNullOrEmpty(sec.Icono))
                            {
                                JackApplication.PicassoInstance.Load(Uri.EscapeUriString(sec.Icono))
                                .Resize(sectionImgSize, sectionImgSize).Into(icon03);
                            }

                            eventsFrameSec.Click += (sender, e) =>
                            {
                                StartActivity(typeof(NewsActivity));
                            };
                        }
                        else if (sec.Codigo == "05") //Comunicacion
                        {
                            var commsFrameSec = FindViewById<View>(Resource.Id.commsFrameSec);
                            var desc04 = FindViewById<TextView>(Resource.Id.desc04);
                            var title04 = FindViewById<TextView>(Resource.Id.title04);
                            var icon04 = FindViewById<ImageView>(Resource.Id.icon04);

                            commsFrameSec.Visibility = ViewStates.Visible;

                            title04.Text = sec.Titulo ?? sec.TituloOriginal ?? "";
                            desc04.Text = sec.Descripcion ?? "";
                            if (!string.IsNullOrEmpty(sec.Icono))
                            {
                                JackApplication.PicassoInstance.Load(Uri.EscapeUriString(sec.Icono))
                                .Resize(sectionImgSize, sectionImgSize).Into(icon04);
                            }

                            // Contacto email is read from the personalization when the card is
                            // tapped, not when it is created.
                            commsFrameSec.Click += (sender, e) =>
                            {
                                var intent = new Intent(Intent.ActionSend);
                                // The "message/rfc822" type limits the handlers to email apps.
                                intent.SetType("message/rfc822");
                                intent.PutExtra(Intent.ExtraEmail, new[] { JackApplication.InfoPersonalizacion.EmailContacto });
                                intent.PutExtra(Intent.ExtraSubject, "Contacto móvil");
                                try
                                {
                                    // With no app able to send mail, StartActivity throws, and the
                                    // catch turns that into a short toast instead of a crash.
                                    StartActivity(intent);
                                }
                                catch (Exception)
                                {
                                    Toast.MakeText(this, "No se encontró ninguna aplicación para el envío de correos", ToastLength.Short).Show();
                                }
                            };
                        }
                    }
                }
            }

            // About is wired whether or not personalization loaded, since its frame does not
            // depend on the section list.
            aboutusFrame.Click += (sender, e) =>
            {
                StartActivity(typeof(AboutActivity));
            };
        }

        /// <summary>
        /// Shows an informational dialog for the role with no screen yet; its single button and a
        /// cancel by back or an outside tap both just close it.
        /// </summary>
        public void showMessage()
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle("No disponible");
            alert.SetMessage("Proximamente se liberarán versiones para su rol en la institución");
            alert.SetPositiveButton("Aceptar", (sender2, args) =>
            {
                return;
            });
            alert.SetCancelable(true);
            alert.Show();
        }

        protected override void OnStart()
        {
            // Registers this activity for app bar offset changes, which drive the icon fade and
            // the logo.
            FindViewById<AppBarLayout>(Resource.Id.appBar).AddOnOffsetChangedListener(this);
            base.OnStart();
        }

        /// <summary>
        /// verticalOffset runs from 0 when fully expanded to minus TotalScrollRange when fully
        /// collapsed. With a range of 400 px and an offset of -100, the icons get alpha (400 - 100)
        /// / 400 = 0.75. The logo uses Drawable alpha (0 to 255) and turns opaque below 0.005, so
        /// with a 400 px range it appears only once the offset goes past 398 px.
        /// </summary>
        public void OnOffsetChanged(AppBarLayout layout, int verticalOffset)
        {
            // Remember the total scrollable range
            int scrollRange = System.Math.Abs(appBar.TotalScrollRange);
            // Remember the vertical offset
            int absOffset = System.Math.Abs(verticalOffset);
            // Calculate a percent offset based upon the size of the CollapsingToolbar
            float percentOffset = System.Math.Abs((float)(scrollRange - absOffset) / scrollRange);

            // Change the icon container opacity to the percent offset
            iconContainer.Alpha = percentOffset;

            //Animate Toolbar logo
            Toolbar.Logo.Alpha = percentOffset < .005 ? 255 : 0;
        }

        /// <summary>
        /// The menu is rebuilt from the token each time it is created: item id 1 is logout, id 2 is
        /// login, and OnOptionsItemSelected relies on those ids.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (!string.IsNullOrEmpty(Settings.AuthToken))
                menu.Add(1, 1, 1, "Cerrar sesión");
            else
                menu.Add(1, 2, 1, "Iniciar sesión");

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == 1)
            {
                // Logout asks for confirmation first, and nothing changes if the user declines.
                AndroidUtils.DisplayAlert(this, "Cerrar sesión", "¿Está seguro que desea cerrar sesión?", true, (sender, e) =>
                {
                    // Clearing the token makes the Results card require a login again.
                    Settings.AuthToken = null;
                    Finish();
                    // After logout the home activity is picked from the "Template" resource, as
                    // the splash does, but after login this activity always restarts itself.
                    if (Resources.GetString(Resource.String.Template) == "Main") {
                        StartActivity(typeof(MainActivity));
                    }
                    else
                    {
                        StartActivity(typeof(MainActivityAlternate));
                    }
                   
                });
                return true;
            }
            else if (item.ItemId == 2)
            {
                LoginDialogActivity login = new LoginDialogActivity();
                // After a login this activity finishes and starts a new copy of itself, so the
                // menu and the session state are built again.
                login.OnLoginSuccess += (sender, e) =>
                {
                    Finish();
                    this.InvalidateOptionsMenu();
                    StartActivity(typeof(MainActivityAlternate));
                };
                login.Show(this.SupportFragmentManager.BeginTransaction(), "login_dialog");
                return true;
            }
            // Items other than the two added here go to the base handling.
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // A back press first pops any fragment on the back stack and leaves the activity only
            // when none are left.
            if (SupportFragmentManager.BackStackEntryCount > 0)
                SupportFragmentManager.PopBackStack();
            else
                base.OnBackPressed();
        }
    }
}
