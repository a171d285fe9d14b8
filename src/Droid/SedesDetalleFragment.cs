/*
 * Shows one campus. OnResume reads the "sede" id from the activity's intent, and
 * DataService.GetSede delivers the Sede to UpdateInfo through its callback and through the task's
 * result. UpdateInfo fills the text rows, loads up to three photos with Picasso, requests the map
 * when coordinates exist, and asks for the campus's programs. UpdatePrograma lists those programs
 * as clickable rows, and OnMapReady marks the stored sede. The views exist by then, since OnResume
 * follows OnCreateView in the fragment lifecycle.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Squareup.Picasso;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class SedesDetalleFragment : Fragment, IOnMapReadyCallback, ViewTreeObserver.IOnScrollChangedListener
    {

        /// <summary>
        /// Set by UpdateInfo before it posts its UI work; OnMapReady reads it later for coordinates
        /// and name.
        /// </summary>
        private Sede sede;

        private ImageView image1;
        private ImageView image2;
        private ImageView image3;
        private TextView title;
        private TextView direccion;
        private TextView telefono;
        private TextView email;
        private TextView paginaWeb;
        private TextView tituloProgramas;
        private LinearLayout programas;
        /// <summary>
        /// The map container, hidden when either coordinate is missing.
        /// </summary>
        private View map;

        private ScrollView scroll;

        /// <summary>
        /// The tap actions of the web, e-mail and phone rows; UpdateInfo replaces them, so each row
        /// keeps one action, for the latest campus data.
        /// </summary>
        private EventHandler webClick, emailClick, telefonoClick;

        /// <summary>
        /// The parameterless constructor lets Android re-create the fragment. The data is loaded in
        /// OnResume either way.
        /// </summary>
        public SedesDetalleFragment() { }

        public SedesDetalleFragment(Sede sede)
        {
            this.sede = sede;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Defaults to 0 when the intent has no "sede" extra.
            int sedeId = Activity.Intent.GetIntExtra("sede", 0);
   
            JackApplication.DataService.GetSede(sedeId, UpdateInfo)
                .ContinueWith(t =>
                {
                    // An inner message mentioning "conexión a internet" is shown long. Any other
                    // failure shows the aggregate message briefly.
                    if (t.Exception != null)
                    {
                        Activity?.RunOnUiThread(() =>
                        {
                            if (t.Exception.InnerException.Message.Contains("conexión a internet"))
                            {
                                Toast.MakeText(Activity, t.Exception.InnerException.Message, ToastLength.Long).Show();
                            }
                            else
                            {
                                Toast.MakeText(Activity, t.Exception.Message, ToastLength.Short).Show();
                            }
                        });
                        
                        return;
                    }

                    // This can run after the callback given to GetSede has already filled the
                    // view, so UpdateInfo must tolerate repeated calls.
                    UpdateInfo(t.Result);
                });
        }

        /// <summary>
        /// Rows with no value are hidden; a row that has one shows, with one click action, which
        /// dials, mails or browses.
        /// </summary>
        public void UpdateInfo(Sede sede)
        {
            this.sede = sede;
            Activity?.RunOnUiThread(() =>
            {
                Activity.Title = sede.Nombre;

                // Html.FromHtml renders the label in bold before the number. The text is set even
                // when the row is hidden below.
                telefono.TextFormatted = Html.FromHtml($"<strong>Teléfono:</strong> {sede.Telefono}");
               
                email.Text = sede.Email;
                paginaWeb.Text = sede.PaginaWeb;

                if (!string.IsNullOrEmpty(sede.PaginaWeb))
                {
                    var url = sede.PaginaWeb;
                    if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                    {
                        url = "http://" + url;
                    }

                    paginaWeb.Visibility = ViewStates.Visible;
                    // On the first run webClick is null, and unsubscribing null does nothing.
                    paginaWeb.Click -= webClick;
                    webClick = delegate
                    {
                        var uri = Android.Net.Uri.Parse(url);
                        Intent intent = new Intent(Intent.ActionView);
                        intent.SetData(uri);
                        StartActivity(intent);
                    };
                    paginaWeb.Click += webClick;
                }
                else
                {
                    paginaWeb.Visibility = ViewStates.Gone;
                }

                if (!string.IsNullOrEmpty(sede.Email))
                {
                    email.Visibility = ViewStates.Visible;
                    email.Click -= emailClick;
                    emailClick = delegate
                    {
                        // A mailto URI with ActionSendto lets a mail app open with the address
                        // filled in.
                        Intent intent = new Intent(Intent.ActionSendto, Android.Net.Uri.FromParts("mailto", sede.Email, null));
                        StartActivity(intent);
                    };
                    email.Click += emailClick;
                }
                else
                {
                    email.Visibility = ViewStates.Gone;
                }
                
                if (!string.IsNullOrEmpty(sede.Telefono)) {
                    telefono.Visibility = ViewStates.Visible;
                    telefono.Click -= telefonoClick;
                    telefonoClick = delegate
                    {
                        // ActionDial opens the dialer with the number filled in, without placing
                        // the call.
                        Intent intent = new Intent(Intent.ActionDial);
                        intent.SetData(Android.Net.Uri.FromParts("tel", sede.Telefono, null));
                        StartActivity(intent);
                    };
                    telefono.Click += telefonoClick;
                }
                else
                {
                    telefono.Visibility = ViewStates.Gone;
                }

                // The map is a child fragment of this one, found by id in the inflated layout.
                SupportMapFragment supportMapFragment = (SupportMapFragment)this.ChildFragmentManager.FindFragmentById(Resource.Id.map);

                if (string.IsNullOrEmpty(sede.Latitud) || string.IsNullOrEmpty(sede.Longitud))
                {
                    map.Visibility = ViewStates.Gone;
                }
                else
                {
                    // OnMapReady is called later with the map and reads this.sede for the
                    // coordinates.
                    supportMapFragment.GetMapAsync(this);
                }

                if(sede.Imagenes != null && sede.Imagenes.Count > 0)
                {

                    // Each photo gets its own PicassoCallback. LoadAgain repeats the same load
                    // into the same view with the same handler, for PicassoCallback to invoke.
                    PicassoCallback handler = new PicassoCallback(image1);
                    handler.LoadAgain = () => {
                        // Uri.EscapeUriString percent-encodes characters such as spaces in the
                        // stored address.
                        JackApplication.PicassoInstance.Load(Uri.EscapeUriString(sede.Imagenes[0])).Into(image1, handler);
                    };

                    JackApplication.PicassoInstance.Load(Uri.EscapeUriString(sede.Imagenes[0])).Into(image1, handler);

                    // For each missing photo, the parent of the unused ImageView is hidden. For
                    // example, two photos fill image1 and image2 and hide image3's container.
                    if (sede.Imagenes.Count > 1)
                    {
                        PicassoCallback handler2 = new PicassoCallback(image2);
                        handler2.LoadAgain = () => {
                            JackApplication.PicassoInstance.Load(Uri.EscapeUriString(sede.Imagenes[1])).Into(image2, handler2);
                        };

                        JackApplication.PicassoInstance.Load(Uri.EscapeUriString(sede.Imagenes[1])).Into(image2, handler2);

                        if (sede.Imagenes.Count > 2)
                        {
                            PicassoCallback handler3 = new PicassoCallback(image3);
                            handler3.LoadAgain = () => {
                                JackApplication.PicassoInstance.Load(Uri.EscapeUriString(sede.Imagenes[2])).Into(image3, handler3);
                            };
                            JackApplication.PicassoInstance.Load(Uri.EscapeUriString(sede.Imagenes[2])).Into(image3, handler3);

                        }
                        else
                        {
                            ((View)image3.Parent).Visibility = ViewStates.Gone;
                        }
                    }
                    else
                    {
                        ((View)image2.Parent).Visibility = ViewStates.Gone;
                        ((View)(image3.Parent)).Visibility = ViewStates.Gone; 
                    }                
                }
                else
                {
                    ((View)image1.Parent).Visibility = ViewStates.Gone;
                    ((View)image2.Parent).Visibility = ViewStates.Gone;
                    ((View)(image3.Parent)).Visibility = ViewStates.Gone;
                }

                title.Text = sede.Nombre;
                direccion.Text = sede.Ubicacion;         

                // Programs are requested only when the campus lists ids; otherwise both the
                // heading and the list are hidden.
                if(sede.Programas != null && sede.Programas.Count > 0)
                {
                    JackApplication.DataService.GetProgramas(sede.Programas.ToArray(), UpdatePrograma).ContinueWith(t =>
                    {
                        if(t.Exception != null)
                        {
                            Activity?.RunOnUiThread(() =>
                            {
                                // Shows the first inner exception's message, with no special case
                                // for a connection failure.
                                Toast.MakeText(Activity, t.Exception.InnerExceptions[0].Message, ToastLength.Short).Show();
                            });
                            return;
                        }
                        UpdatePrograma(t.Result);
                    });
                }
                else
                {
                    tituloProgramas.Visibility = ViewStates.Gone;
                    programas.Visibility = ViewStates.Gone;
                }
                
            });
        }

        void UpdatePrograma(System.Collections.Generic.List<Programa> programasList)
        {
            Activity?.RunOnUiThread(() =>
            {
                LayoutInflater inflater = LayoutInflater.FromContext(programas.Context);
                // Clearing first keeps calls from both the callback and the continuation from
                // duplicating rows.
                programas.RemoveAllViews();

                foreach (var programa in programasList)
                {
                    // Inflating against the container without attaching gives the row layout
                    // parameters; they are replaced below and the row added by hand.
                    View row = inflater.Inflate(Resource.Layout.RowCursosNoticias, programas, false);
                    row.FindViewById<TextView>(Resource.Id.tvTitle).Text = programa.Nombre;
                    row.Click += delegate {

                        Intent intent = new Intent(Activity, typeof(ProgramasDetalleActivity));
                        intent.PutExtra("programa", programa.Id);
                        StartActivity(intent);

                    };
                    row.Clickable = true;
                    // The row's width matches the container and its height wraps the content.
                    row.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    programas.AddView(row);
                }
            });
        }



        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View ret = inflater.Inflate(Resource.Layout.DetallesDeSede, null);


            image1 = ret.FindViewById<ImageView>(Resource.Id.image);
            image2 = ret.FindViewById<ImageView>(Resource.Id.image2);
            image3 = ret.FindViewById<ImageView>(Resource.Id.image3);

            title = ret.FindViewById<TextView>(Resource.Id.title);
            direccion = ret.FindViewById<TextView>(Resource.Id.direccion);
            telefono = ret.FindViewById<TextView>(Resource.Id.telefono);
            email = ret.FindViewById<TextView>(Resource.Id.email);
            paginaWeb = ret.FindViewById<TextView>(Resource.Id.paginaWeb);

            programas = ret.FindViewById<LinearLayout>(Resource.Id.programasLinearLayout);
            tituloProgramas = ret.FindViewById<TextView>(Resource.Id.tituloProgramas);

            map = ret.FindViewById(Resource.Id.map);

            scroll = ret.FindViewById<ScrollView>(Resource.Id.scroll);
            // Registers this fragment for every scroll change of the ScrollView, delivered to
            // OnScrollChanged.
            scroll.ViewTreeObserver.AddOnScrollChangedListener(this);

            return ret;
        }

        public void OnMapReady(GoogleMap map)
        {
            // The location dot is turned on, but the recenter button stays hidden.
            map.UiSettings.MyLocationButtonEnabled = false;
            map.MyLocationEnabled = true;

            // The coordinates are stored as strings with a dot for decimals, whatever the device's
            // language; UpdateInfo only asks for the map when both are non-empty.
            var latlng = new LatLng(double.Parse(sede.Latitud, CultureInfo.InvariantCulture), double.Parse(sede.Longitud, CultureInfo.InvariantCulture));
            var marker = new MarkerOptions();
            marker.SetPosition(latlng);
            marker.SetTitle(sede.Nombre);
            marker.SetIcon(BitmapDescriptorFactory.DefaultMarker());
            marker.Visible(true);

            // Each UpdateInfo asks for the map again, so the marker of an earlier call goes first.
            map.Clear();
            map.AddMarker(marker);

            // Zoom level 15 centred on the campus, applied without animation.
            var cameraPosition = CameraUpdateFactory.NewLatLngZoom(latlng, 15f);
            map.MoveCamera(cameraPosition);
        }

        public void OnScrollChanged()
        {
            int scrollY = scroll.ScrollY;
            // A parallax effect: scrolling 200 px moves image1 down 100 px, so it seems to scroll
            // at half the speed of the content.
            image1.TranslationY = scrollY * 0.5f;
        }
    }
}
