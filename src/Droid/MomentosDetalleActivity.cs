/*
 * Shows one saved photo with delete and share buttons. When launched with the "generate" extra
 * set, it first shows a fixed-aspect crop editor on the image at the "imageUrl" extra. Accepting
 * the crop passes the cropped bitmap to GenerateImage, whose resulting URI replaces imageUri
 * before SetFinalImage switches to the final view. Canceling the crop closes the activity. The
 * share text is stored in Settings.AppSettings under the image's file name, and deleting the image
 * also removes that entry.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Java.IO;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using Com.Edmodo.Cropper;

namespace DRAROLIO.Jack.Mobile.Droid
{
	[Activity(Label = "@string/momentos_title", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public partial class MomentosDetalleActivity : BaseActivity
	{
		readonly FilesHelper filesHelper;
		readonly MomentosService servicioMomentos;

		ImageView image;
		Android.Net.Uri imageUri;
		string shareMessage;
		ImageView shareButton;
		ImageView deleteButton;
		int imageWidth;
		int imageHeight;
		CropImageView cropImageView;
		View cropLayout;
		View mainLayout;

		protected override int LayoutResource => Resource.Layout.activity_momentos_detalle;

		public MomentosDetalleActivity()
		{
			filesHelper = new FilesHelper(this);
			servicioMomentos = new MomentosService(JackApplication.AplentId);
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			image = FindViewById<ImageView>(Resource.Id.image);
			deleteButton = FindViewById<ImageView>(Resource.Id.btnDelete);
			shareButton = FindViewById<ImageView>(Resource.Id.btnShare);
			cropImageView = FindViewById<CropImageView>(Resource.Id.cropImageView);
			cropLayout = FindViewById<View>(Resource.Id.layCrop);
			mainLayout = FindViewById<View>(Resource.Id.parent);

			View cancelCrop = FindViewById<View>(Resource.Id.layBack);
			View acceptCrop = FindViewById<View>(Resource.Id.layAccept);

			int screenWidth = Resources.DisplayMetrics.WidthPixels;
			int marginSizePixels = AndroidUtils.DPToPixels(this, 40);

			// Sets a square display side equal to the screen width minus a 40 dp margin in pixels;
			// with 1080 pixels and a 120-pixel margin, both are 960.
			imageWidth = (imageHeight = screenWidth - marginSizePixels);

			cropImageView.SetGuidelines(2);
			cropImageView.SetFixedAspectRatio(true);
			cropImageView.ScaleType = ImageView.ScaleType.FitCenter;
			cropImageView.SetCropShape(CropImageView.CropShape.RECTANGLE);
			imageUri = Android.Net.Uri.Parse(Intent.GetStringExtra("imageUrl"));

			if (Intent.GetBooleanExtra("generate", false))
			{
				//La imagen no está guardada, mostrar el editor
				deleteButton.Visibility = shareButton.Visibility = ViewStates.Gone;
				cropImageView.SetImageUri(imageUri);
			}
			else
			{
				SetFinalImage();
			}

			deleteButton.Click += (sender, e) =>
			{
				AndroidUtils.DisplayAlert(this, "Eliminar imagen", "¿Está seguro que desea eliminar la imagen?", true, (obj, eArgs) =>
				{
					// Removes the file, its share text and its MediaStore row matched by absolute
					// path, in that order, and then closes the activity.
					File f = new File(imageUri.Path);
					f.Delete();
					Settings.AppSettings.Remove(imageUri.LastPathSegment);
					ContentResolver.Delete(MediaStore.Images.Media.ExternalContentUri,
						MediaStore.Images.Media.InterfaceConsts.Data + "=?",
						new string[] { f.AbsolutePath });


					Finish();
				}, null);
			};

			shareButton.Click += (sender, e) =>
			{
				Intent sharingIntent = new Intent(Intent.ActionSend);
				sharingIntent.SetType("image/*");
				sharingIntent.PutExtra(Intent.ExtraText, shareMessage);
				sharingIntent.PutExtra(Intent.ExtraStream, imageUri);
				StartActivityForResult(Intent.CreateChooser(sharingIntent, "Seleccione"), 1);
			};

			acceptCrop.Click += (sender, e) =>
			{
				// The views switch to the final layout before cropping starts, and both error
				// paths switch them back so the user can retry.
				mainLayout.Visibility = ViewStates.Visible;
				cropLayout.Visibility = ViewStates.Gone;

				try
				{
					Android.Graphics.Bitmap bm = cropImageView.GetCroppedImage();

					// The continuation may run off the UI thread, so view changes, the Toast and
					// the bitmap recycle go through RunOnUiThread. The bitmap is recycled whether
					// GenerateImage succeeded or failed.
					GenerateImage(bm).ContinueWith(t =>
					{
						RunOnUiThread(() =>
						{
							if (bm != null)
								bm.Recycle();

							if (t.Exception != null)
							{
								Toast.MakeText(this, "Ocurrió un error al generar la imagen", ToastLength.Short).Show();
								mainLayout.Visibility = ViewStates.Gone;
								cropLayout.Visibility = ViewStates.Visible;
								return;
							}

							imageUri = t.Result;
							SetFinalImage();
						});
					});
				}
				catch
				{
					// Handles failures raised synchronously by GetCroppedImage or while starting
					// GenerateImage.
					Toast.MakeText(this, "Ocurrió un error al generar la imagen", ToastLength.Short).Show();
					mainLayout.Visibility = ViewStates.Gone;
					cropLayout.Visibility = ViewStates.Visible;
				}
			};

			cancelCrop.Click += (sender, e) =>
			{
				Finish();
			};
		}

		void SetFinalImage()
		{
			mainLayout.Visibility = ViewStates.Visible;
			cropLayout.Visibility = ViewStates.Gone;

			JackApplication.PicassoInstance.Load(imageUri).Into(image);
			// A missing settings entry gives an empty share text.
			shareMessage = Settings.AppSettings.GetValueOrDefault(imageUri.LastPathSegment, "");

			deleteButton.Visibility = shareButton.Visibility = ViewStates.Visible;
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
