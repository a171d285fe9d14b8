/*
 * Shows the app's saved photos in a three-column grid and lets the user add one by taking a
 * picture or picking an image. OnRefresh loads the list off the UI thread on create, on resume and
 * on a swipe, and shows an empty message when there are no photos. A picture is taken into a temp
 * file whose URI is kept in mImageCaptureUri and saved across recreation. A camera or gallery
 * result, like a tap on a grid item, opens MomentosDetalleActivity with the image URI and a flag
 * telling whether the image is new.
 */
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Net;
using System;
using System.Threading;
using Java.IO;

namespace DRAROLIO.Jack.Mobile.Droid
{
    [Activity(Label = "@string/momentos_title", LaunchMode = LaunchMode.SingleTop,ScreenOrientation = ScreenOrientation.Portrait)]
    public class MomentosActivity : BaseActivity, SwipeRefreshLayout.IOnRefreshListener
    {
        /// <summary>
        /// Request codes that tell the two results apart in OnActivityResult.
        /// </summary>
        private const int PICK_FROM_CAMERA = 1;
        private const int PICK_FROM_GALLERY = 2;

        /// <summary>
        /// Where the camera writes the picture. It is saved under "file-uri" because the activity
        /// can be recreated while the camera app is open, and the result needs the URI afterwards.
        /// </summary>
        Android.Net.Uri mImageCaptureUri;

        /// <summary>
        /// Used both for listing the photos and for creating the camera's temp file.
        /// </summary>
        private readonly FilesHelper filesHelper;
        private RecyclerView recyclerView;
        SwipeRefreshLayout swipeRefreshLayout;
        TextView emptyMessage;

        private MomentosAdapter adapter;
        private ProgressBar progress;
        private Java.IO.File cameraFile;

        private int imageWidth;
        private int imageHeight;

        public MomentosActivity()
        {
            filesHelper = new FilesHelper(this);
        }

        protected override int LayoutResource => Resource.Layout.Momentos;
        
        /// <summary>
        /// Reloads each time the activity returns to the foreground, so files added while it was
        /// away show in the grid.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            OnRefresh();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // An empty saved string means no capture was in progress and leaves the URI null.
            if (savedInstanceState != null)
            {
                string uri = savedInstanceState.GetString("file-uri");
                if (!String.IsNullOrEmpty(uri))
                    mImageCaptureUri = Android.Net.Uri.Parse(uri);
            }

            swipeRefreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefresh);
            recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            progress = FindViewById<ProgressBar>(Resource.Id.progressBar);
            emptyMessage = FindViewById<TextView>(Resource.Id.emptyMessage);

            swipeRefreshLayout.SetOnRefreshListener(this);
            // Item changes do not resize the RecyclerView itself, which lets it skip a full layout
            // pass.
            recyclerView.HasFixedSize = true;
            var layoutManager = new GridLayoutManager(this, 3);

            adapter = new MomentosAdapter(this);
            // e is the position in adapter.files; existing photos open with generate false.
            adapter.ItemClick += (sender, e) =>
            {
                OpenDetails(Android.Net.Uri.FromFile(adapter.files[e]), false);
            };

            recyclerView.SetLayoutManager(layoutManager);
            recyclerView.SetAdapter(adapter);

            //Loads images dimensions
            int width = Resources.DisplayMetrics.WidthPixels;
            int padding = AndroidUtils.DPToPixels(this, 40);
            // Square images one screen width minus 40 dp on each side.
            imageWidth = imageHeight = width - padding;

            OnRefresh();
        }

        public void OnRefresh()
        {
            // Reads the file list on a pool thread, then hands it to the adapter and updates the
            // views on the UI thread; OnCreate and OnResume can each queue a load.
            ThreadPool.QueueUserWorkItem((w) =>
            {
                var files = filesHelper.GetPhotos();
                RunOnUiThread(() =>
                {
                    adapter.files = files;
                    adapter.NotifyDataSetChanged();
                    progress.Visibility = ViewStates.Gone;
                    swipeRefreshLayout.Refreshing = false;
                    // An empty list hides the swipe container and shows the empty message; any
                    // photo reverses that.
                    if (adapter.ItemCount == 0)
                    {
                        swipeRefreshLayout.Visibility = ViewStates.Gone;
                        emptyMessage.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        swipeRefreshLayout.Visibility = ViewStates.Visible;
                        emptyMessage.Visibility = ViewStates.Gone;
                    }
                });
            });
        }

        /// <summary>
        /// True when at least one activity answers ActionImageCapture with the default category;
        /// OnPrepareOptionsMenu uses this to gate the camera item.
        /// </summary>
        bool IsThereAnAppToTakePictures()
        {
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            var availableActivities = PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        } 
        
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            if ( mImageCaptureUri == null ) {
                // An empty string stands for no URI, and OnCreate reads it back as null.
                outState.PutString("file-uri", "");
            } else {
                outState.PutString("file-uri", mImageCaptureUri.ToString());
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_momentos, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            // The take-photo item stays in the menu but is disabled when no camera app is
            // available.
            if (!IsThereAnAppToTakePictures())
                menu.FindItem(Resource.Id.menuMomentosTomarFoto).SetEnabled(false);

            return base.OnPrepareOptionsMenu(menu);
        } 
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    // Up finishes this activity; the two photo actions fall through to the base
                    // handling after they start.
                    Finish();
                    return true;
                case Resource.Id.menuMomentosSeleccionarFoto:
                    SelectPicture();
                    break;
                case Resource.Id.menuMomentosTomarFoto:
                    TakePicture();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        void SelectPicture()
        {
            var intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            StartActivityForResult(Intent.CreateChooser(intent, "Seleccione la imagen"), PICK_FROM_GALLERY);
        }

        void TakePicture()
        {
            var intent = new Intent(MediaStore.ActionImageCapture);
            // Each capture gets a new temp file, and its URI is passed as ExtraOutput so that the
            // camera writes the full image there.
            cameraFile = filesHelper.NewTempFile();
            mImageCaptureUri = Android.Net.Uri.FromFile(cameraFile);
            intent.PutExtra(MediaStore.ExtraOutput,mImageCaptureUri);
            StartActivityForResult(intent, PICK_FROM_CAMERA);
        }

        public override void OnBackPressed()
        {
            if (SupportFragmentManager.BackStackEntryCount > 0)
                SupportFragmentManager.PopBackStack();
            else
                base.OnBackPressed();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // A cancel returns silently; any other result that is not OK shows an error toast.
            if (resultCode == Result.Canceled)
            {
                return;
            }
            if (resultCode != Result.Ok)
            {
                Toast.MakeText(this, "Ocurrió un error", ToastLength.Short).Show();
                return;
            }

            switch (requestCode)
            {
                case PICK_FROM_CAMERA:
                    // The camera's result intent is not read, because the image is already in the
                    // file at mImageCaptureUri.
                    OpenDetails(mImageCaptureUri, true);
                    break;
                case PICK_FROM_GALLERY:
                    // A pick with no file path (another volume, a provider without one) opens as
                    // its own content URI.
                    var path = MediaHelpers.GetPath(this, data.Data);
                    var imageUrl = path == null ? data.Data : Android.Net.Uri.FromFile(new Java.IO.File(path));
                    OpenDetails(imageUrl, true);
                    break;
            }
        }

        /// <summary>
        /// Passes the URI as the string extra "imageUrl" and generate as a bool: true for new
        /// captures and picks, false for photos already in the grid.
        /// </summary>
        void OpenDetails(Android.Net.Uri uri, bool generate)
        {
            var intent = new Intent(this, typeof(MomentosDetalleActivity));
            intent.PutExtra("imageUrl", uri.ToString());
            intent.PutExtra("generate", generate);
            StartActivity(intent);
        }
    }
}
