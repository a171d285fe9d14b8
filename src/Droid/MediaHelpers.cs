/*
 * Turns a URI picked by the user into a file-system path, returning null when no path can be
 * found. On KitKat and later, document URIs are handled by provider authority: external storage
 * maps its "primary" volume onto the external storage directory, Downloads and media documents are
 * looked up with a content resolver query of the _data column, and any other document is copied
 * into a temp file whose path is returned. Other URIs are handled by scheme, with a _data query
 * for content and the raw path for file.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using System;
using System.IO;
using System.Collections.Generic;
using Android.Net;
using Android.Provider;
using Java.IO;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public static class MediaHelpers
    {
        /// <summary>
        /// The provider column that holds a file's path, and the selection that binds one row id to
        /// it.
        /// </summary>
        private const string DATA_COLUMN = "_data";
        private const string SELECTION_QUERY = "_id=?";

        public static string GetPath(Context context, Android.Net.Uri uri) {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat && DocumentsContract.IsDocumentUri(context, uri)) {
                if (IsExternalStorageDocument(uri)) {
                    // A document id has the form "volume:relative path", so "primary:DCIM/a.jpg"
                    // gives the external storage directory plus "/DCIM/a.jpg". Any other volume
                    // falls through to the final null.
                    string[] docids = DocumentsContract.GetDocumentId(uri).Split( new char[]{':'});
                    string type = docids[0];
                    if ("primary".Equals(type, StringComparison.OrdinalIgnoreCase)) {
                        return Android.OS.Environment.ExternalStorageDirectory + "/" + docids[1];
                    }
                }
                // DownloadsProvider
                else if (IsDownloadsDocument(uri)) {
                    string id = DocumentsContract.GetDocumentId(uri);
                    // Only a numeric Downloads document id maps to a download; newer devices give
                    // others ("msf:12", "raw:/..."), which have no path here.
                    long downloadId;
                    if (!long.TryParse(id, out downloadId))
                        return null;
                    Android.Net.Uri contentUri = ContentUris.WithAppendedId(Android.Net.Uri.Parse("content://downloads/public_downloads"), downloadId);
                    return GetDataColumn(context, contentUri, null, null);
                }
                // MediaProvider
                else if (IsMediaDocument(uri)) {

                    // A media id has the form "type:rowid": "image:57" queries the external images
                    // table for _id 57.
                    string[] docids = DocumentsContract.GetDocumentId(uri).Split( new char[]{':'});
                    string type = docids[0];

                    var contentUri = default(Android.Net.Uri);
                    if ("image".Equals(type)) {
                        contentUri = MediaStore.Images.Media.ExternalContentUri;
                    } else if ("video".Equals(type)) {
                        contentUri = MediaStore.Video.Media.ExternalContentUri;
                    } else if ("audio".Equals(type)) {
                        contentUri = MediaStore.Audio.Media.ExternalContentUri;
                    }
                    
                    string[] selectionArgs = new string[] {docids[1]};
                    return GetDataColumn(context,contentUri,SELECTION_QUERY,selectionArgs);
                } 
                // Google Photos
                else {
                    // Any other document provider gets no path lookup; its content is copied into
                    // a new temp file, and the caller receives the path of that copy, not of the
                    // original.
                    var path = string.Empty;
                    FilesHelper fileHelper = new FilesHelper(context);
                    using (var tempFile = fileHelper.NewTempFile()) {
                        using (var fileStream = System.IO.File.OpenWrite(tempFile.AbsolutePath)) {
                            using (var inputStream = context.ContentResolver.OpenInputStream(uri)) {
                                inputStream.CopyTo(fileStream);
                            }
                        }
                        // Disposing the Java.IO.File wrapper at the end of the using block
                        // releases only the wrapper, so the copied file stays at the returned
                        // path.
                        path = Android.Net.Uri.FromFile(tempFile).Path;
                    }
                    return path;
                }
            } else { 

                // Before KitKat, and for URIs that are not documents, a content URI is looked up
                // by its _data column and a file URI gives its own path.
                if ("content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase)) {
                    return GetDataColumn(context, uri, null, null);
                }
                else if ("file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase)) {
                    return uri.Path;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the _data value of the first row, or null when the query yields no cursor or no
        /// rows. The finally block closes the cursor on every path, including when
        /// GetColumnIndexOrThrow throws because the column is missing.
        /// </summary>
        public static string GetDataColumn(Context context, Android.Net.Uri uri, string selection, string[] selectionArgs) {
            var cursor = default(Android.Database.ICursor);
            var projection = new string[] {DATA_COLUMN};
            
            try {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                if (cursor != null && cursor.MoveToFirst()) {
                    int index = cursor.GetColumnIndexOrThrow(DATA_COLUMN);
                    return cursor.GetString(index);
                }
            } finally {
                if (cursor != null) {
                    cursor.Close();
                }
            }
            return null;
        }

        /// <summary>
        /// Each check compares the URI authority with a known provider's authority, exactly and
        /// with case.
        /// </summary>
        public static bool IsExternalStorageDocument(Android.Net.Uri uri) {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        public static bool IsDownloadsDocument(Android.Net.Uri uri) {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        public static bool IsMediaDocument(Android.Net.Uri uri) {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }
        
        public static bool IsGooglePhotosUri(Android.Net.Uri uri) {
            return "com.google.android.apps.photos.content".Equals(uri.Authority);
        }

        public static bool IsGoogleDriveUri(Android.Net.Uri uri) {
            return "com.google.android.apps.docs.storage".Equals(uri.Authority);
        }
    }
}
