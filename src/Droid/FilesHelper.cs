/*
 * Manages the app's photo files on Android. A per-app folder under the shared Pictures directory
 * holds saved JPEGs, and a cache folder holds temporary ones. Helpers copy, move and delete files
 * and decode bitmaps scaled down to a requested size. The instance is also the JPEG filename
 * filter that GetPhotos passes to ListFiles. Every access to PhotosDir, including through
 * GetPhotos and NewPhoto, goes through GetPicturesDirectory, which computes the path once but
 * rebroadcasts a media scan and recreates the folder if it is missing.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Net;

namespace DRAROLIO.Jack.Mobile.Droid
{
	public class FilesHelper : Java.Lang.Object, Java.IO.IFilenameFilter
	{
		Context context;
		Java.IO.File photosDir;

		public FilesHelper(Context context)
		{
			this.context = context;
		}

		/// <summary>
		/// Caches the folder path on first use, naming it after the app_name string resource. The
		/// scan broadcast and the Mkdirs check run on every call, so a folder deleted outside the
		/// app is recreated on the next access.
		/// </summary>
		private Java.IO.File GetPicturesDirectory()
		{
			if (photosDir == null)
				photosDir = new Java.IO.File(
					Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures),
					context.Resources.GetString(Resource.String.app_name));

			Intent scanIntent = new Intent(Intent.ActionMediaScannerScanFile);
			scanIntent.SetData(Android.Net.Uri.FromFile(photosDir));
			context.SendBroadcast(scanIntent);

			if (!photosDir.Exists())
				photosDir.Mkdirs();

			return photosDir;
		}

		private Java.IO.File GetTempDirectory()
		{
			Java.IO.File tempDir;

			// Uses the external cache when external storage is mounted, and the internal cache
			// otherwise.
			if (Android.OS.Environment.ExternalStorageState == Android.OS.Environment.MediaMounted)
				tempDir = context.ExternalCacheDir;
			else
				tempDir = context.CacheDir;

			if (!tempDir.Exists())
				tempDir.Mkdirs();

			return tempDir;
		}

		public Java.IO.File[] GetPhotos()
		{
			// ListFiles calls Accept for each entry, and sorting by LastModified descending puts
			// the newest photo first.
			return PhotosDir.ListFiles(this).OrderByDescending(f => f.LastModified()).ToArray();
		}

		public Java.IO.File NewPhoto()
		{
			// Only builds the path; no file is created here. Names carry a timestamp to the
			// second, so two calls within the same second return the same path.
			return new Java.IO.File(PhotosDir, "momento_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg");
		}

		public Java.IO.File NewTempFile()
		{
			return new Java.IO.File(GetTempDirectory(), "TMP_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg");
		}

		public Java.IO.File PhotosDir
		{
			get
			{
				return GetPicturesDirectory();
			}
		}

		public void DeleteFile(Java.IO.File file)
		{
			// If the file is not on disk, nothing is done. Otherwise the MediaStore images table
			// is queried for the row whose data column equals the absolute path, and only the
			// first matching row is deleted through its content URI.
			if (file.Exists())
			{
				string[] projection = { MediaStore.Images.Media.InterfaceConsts.Id };
				string selection = $"{MediaStore.Images.Media.InterfaceConsts.Data} = ?";
				string[] selectionArgs = { file.AbsolutePath };
				Android.Net.Uri queryUri = MediaStore.Images.Media.ExternalContentUri;

				ICursor cursor = context.ContentResolver.Query(queryUri, projection, selection, selectionArgs, null);
				if (cursor.MoveToFirst())
				{
					long id = cursor.GetLong(cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Id));
					Android.Net.Uri deleteUri = ContentUris.WithAppendedId(MediaStore.Images.Media.ExternalContentUri, id);
					context.ContentResolver.Delete(deleteUri, null, null);
				}
				cursor.Close();
			}
		}

		public void CopyFile(Java.IO.File source, Java.IO.File dest)
		{
			var sourceChannel = new Java.IO.FileInputStream(source).Channel;
			Java.Nio.Channels.FileChannel destinationChannel = null;

			try
			{
				// Opened inside the try, so a destination that cannot be opened still closes the
				// source.
				destinationChannel = new Java.IO.FileOutputStream(dest).Channel;
				// Transfers the whole source, from offset 0 to its size, in one call.
				sourceChannel.TransferTo(0, sourceChannel.Size(), destinationChannel);
			}
			finally
			{
				sourceChannel?.Close();
				destinationChannel?.Close();
			}
		}

		public void MoveFile(Java.IO.File source, Java.IO.File dest)
		{
			// The source is deleted only after the copy returns; if CopyFile throws, the source
			// stays in place.
			CopyFile(source, dest);
			source.Delete();
		}

		public static bool CopyExifRotation(Android.Net.Uri sourceFile, Android.Net.Uri destFile)
		{
			// Returns false for a null URI or for any exception while reading or saving EXIF data,
			// and true once the orientation tag is written to the destination.
			if (sourceFile == null || destFile == null)
				return false;

			try
			{
				// ExifInterface takes a file path, not a URI string.
				ExifInterface sourceExif = new ExifInterface(sourceFile.Path);
				ExifInterface destExif = new ExifInterface(destFile.Path);
				destExif.SetAttribute(ExifInterface.TagOrientation, sourceExif.GetAttribute(ExifInterface.TagOrientation));
				destExif.SaveAttributes();
				return true;
			}
			catch
			{
				return false;
			}
		}

		public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
		{
			// Raw height and width of image
			int height = options.OutHeight;
			int width = options.OutWidth;
			int inSampleSize = 1;

			// Example: a 4000x3000 image with a 500x500 request gives halves of 2000x1500. The
			// loop doubles to 2 (1500 > 500), then to 4 (750 > 500), and stops at 375, so it
			// returns 4 and decoding yields about 1000x750. An image already within the request
			// keeps 1.
			if (height > reqHeight || width > reqWidth)
			{
				int halfHeight = height / 2;
				int halfWidth = width / 2;

				// Calculate the largest inSampleSize value that is a power of 2 and keeps both
				// height and width larger than the requested height and width.
				while ((halfHeight / inSampleSize) > reqHeight && (halfWidth / inSampleSize) > reqWidth)
				{
					inSampleSize *= 2;
				}
			}

			return inSampleSize;
		}

		public static Android.Graphics.Bitmap DecodeSampledBitmap(System.IO.Stream stream, int reqWidth, int reqHeight)
		{
			Android.Graphics.Bitmap bm;

			// The stream is buffered in memory because it is read twice, first for bounds and then
			// for pixels, and each pass rewinds Position to 0.
			using (var memStream = new System.IO.MemoryStream())
			{
				stream.CopyTo(memStream);
				memStream.Position = 0;
				var options = new BitmapFactory.Options()
				{
					InJustDecodeBounds = true,
				};

				using (Android.Graphics.Bitmap _ = BitmapFactory.DecodeStream(memStream, null, options))
				{
					// With InJustDecodeBounds set, the first decode only fills OutWidth and
					// OutHeight, which CalculateInSampleSize reads.
					options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);
				}

				memStream.Position = 0;
				options.InJustDecodeBounds = false;
				bm = BitmapFactory.DecodeStream(memStream, null, options);
			}

			return bm;
			}

		public static Android.Graphics.Bitmap DecodeSampledBitmap(string path, int reqWidth, int reqHeight)
		{
			var options = new BitmapFactory.Options
			{
				InJustDecodeBounds = true,
			};
			// Uses the same two-pass decode as the stream overload, but reads the file twice
			// instead of buffering it.
			using(Android.Graphics.Bitmap _ = BitmapFactory.DecodeFile(path, options))
			{
				options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);
			}
			options.InJustDecodeBounds = false;
			return BitmapFactory.DecodeFile(path, options);
		}

		#region IFilenameFilter implementation
		public bool Accept(Java.IO.File dir, string filename)
		{
			// Compares the lowercased name, so "a.jpg" and "A.JPG" both pass and ".jpeg" names do
			// not.
			return filename.ToLower().EndsWith("jpg");
		}
		#endregion

		/// <summary>
		/// Hides the base Dispose, so the cached folder is released only when this is called
		/// through a FilesHelper reference. It then disposes the Java peer.
		/// </summary>
		public new void Dispose()
		{
			photosDir?.Dispose();
			base.Dispose();
		}
	}
}
