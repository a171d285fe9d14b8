/*
 * Drives the photo-moments screens on the device, using one real image that is downloaded once and
 * shared by every test in the class. That image is handed to the app as a camera or gallery result
 * through the "photo" command. It is also copied straight into the app's photos folder, so the
 * grid has content without going through the app. Tests start the device, open MomentosActivity,
 * and check the screen text, the files the app writes into that folder and, after a save, the last
 * moment stored on the server.
 */
using System;
using System.IO;
using System.Net.Http;
using DRAROLIO.Jack.Mobile;
using Xunit;

namespace Jack.Mobile.Tests
{
    /// <summary>
    /// Photo moments on the device: the grid of the app's photos, the camera and the gallery, the
    /// generated moment, and a saved one viewed, shared and deleted.
    /// </summary>
    public class MomentosTests : DeviceTest
    {
        /// <summary>
        /// A real image (the server's header picture) in a file, the one the person hands to the
        /// camera or the gallery.
        /// </summary>
        static readonly Lazy<string> Foto = new Lazy<string>(() =>
        {
            // A new GUID in the name gives each run its own file in the shared temp folder.
            var path = Path.Combine(Path.GetTempPath(), "jack-foto-" + Guid.NewGuid().ToString("N") + ".png");
            // The Lazy factory must be synchronous, so the download blocks on Result; a failed
            // download throws when Foto.Value is first read.
            using (var http = new HttpClient())
                File.WriteAllBytes(path, http.GetByteArrayAsync(RestRequestHandler.ApiUrl + "/imagenes/encabezado.png").Result);
            return path;
        });

        /// <summary>
        /// The app's photos folder (Pictures/app_name) on the started device.
        /// </summary>
        static string Fotos => Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath, "Jack");

        /// <summary>
        /// Opens the moments screen and picks the photo from the gallery, which leads to the
        /// cropper.
        /// </summary>
        string AbrirRecorte()
        {
            // Starts the device, opens the moments screen and picks the image from the gallery;
            // the returned screen is the cropper.
            device.Start();
            device.Run("start MomentosActivity");
            device.Run("menu Seleccionar foto");
            return device.Run("photo " + Foto.Value);
        }

        static void AgregarFoto(string name, DateTime modified)
        {
            // The folder may not exist before the app has saved anything, so it is created first.
            Directory.CreateDirectory(Fotos);
            // File.Copy is called without overwrite, so each name may be added only once per
            // folder.
            File.Copy(Foto.Value, Path.Combine(Fotos, name));
            // The write time is set explicitly because the grid orders photos by it, newest first.
            File.SetLastWriteTime(Path.Combine(Fotos, name), modified);
        }

        [Fact]
        public void The_grid_shows_the_empty_message_then_the_photos_newest_first_and_a_pull_reloads_it()
        {
            device.Start();
            // On a freshly started device, the grid has no photos to show and displays the empty
            // message.
            Assert.Contains("emptyMessage (TextView) \"No hay momentos.", device.Run("start MomentosActivity"));
            device.Run("back");

            // The second photo is a day newer than the first, so it takes grid position 0 and
            // momento_1 takes position 1.
            AgregarFoto("momento_1.jpg", DateTime.Now.AddDays(-2));
            AgregarFoto("momento_2.jpg", DateTime.Now.AddDays(-1));
            var screen = device.Run("start MomentosActivity");
            Assert.Contains("image#0 (ImageView) [file://" + Fotos + "/momento_2.jpg", screen);
            Assert.Contains("image#1 (ImageView) [file://" + Fotos + "/momento_1.jpg", screen);
            Assert.DoesNotContain("emptyMessage", screen);

            // A photo added while the screen is open appears only after the pull-to-refresh, and
            // then at the top, since it is the newest.
            AgregarFoto("momento_3.jpg", DateTime.Now);
            Assert.Contains("image#0 (ImageView) [file://" + Fotos + "/momento_3.jpg", device.Run("click swipeRefresh"));

            // Item 2 is the oldest photo, momento_1, which opens in the detail screen.
            screen = device.Run("click recyclerView#2");
            Assert.Contains("== MomentosDetalleActivity", screen);
            Assert.Contains("image (ImageView) [file://" + Fotos + "/momento_1.jpg", screen);
        }

        [Fact]
        public void A_cancelled_camera_leaves_the_grid_and_a_taken_photo_opens_the_cropper()
        {
            device.Start();
            device.Run("start MomentosActivity");
            // The camera is asked to write to a file URI that the app supplies.
            Assert.Contains("opened: IMAGE_CAPTURE output=file://", device.Run("menu Tomar foto"));
            // A cancelled capture returns to the grid quietly, with no toast.
            var screen = device.Run("photo cancel");
            Assert.Contains("== MomentosActivity", screen);
            Assert.DoesNotContain("toast", screen);

            device.Run("menu Tomar foto");
            screen = device.Run("photo " + Foto.Value);
            Assert.Contains("== MomentosDetalleActivity", screen);
            Assert.Contains("cropImageView (CropImageView) [file://", screen);
            // layBack leaves the cropper and returns to the grid.
            Assert.Contains("== MomentosActivity", device.Run("click layBack"));
        }

        [Fact]
        public void A_photo_picked_from_the_gallery_opens_the_cropper()
        {
            device.Start();
            device.Run("start MomentosActivity");
            // The gallery is opened through a chooser that is limited to images.
            Assert.Contains("opened: chooser \"Seleccione la imagen\" for GET_CONTENT type=image/*", device.Run("menu Seleccionar foto"));

            var screen = device.Run("photo " + Foto.Value);
            // For a file pick, the cropper receives exactly the picked file's URI.
            Assert.Contains("cropImageView (CropImageView) [file://" + Foto.Value + "]", screen);
            Assert.Contains("layAccept (Button) \"Aceptar\"", screen);
        }

        [Fact]
        public void A_picked_document_without_a_file_path_opens_the_cropper_on_its_uri()
        {
            device.Start();
            device.Run("start MomentosActivity");
            // A photo on another storage volume, and a download as newer devices name it.
            foreach (var documento in new[] { "content://com.android.externalstorage.documents/document/1234-5678%3ADCIM%2Ffoto.jpg", "content://com.android.providers.downloads.documents/document/msf%3A12" })
            {
                device.Run("menu Seleccionar foto");
                Assert.Contains("cropImageView (CropImageView) [" + documento + "]", device.Run("photo " + documento));
                // Returning to the grid makes the menu available for the next document.
                device.Run("click layBack");
            }
        }

        [Fact]
        public void The_orientation_is_copied_between_two_photo_files()
        {
            var copia = Foto.Value + ".copia.png";
            // Overwrite is allowed because Foto is shared and an earlier test in the same run may
            // have left this copy.
            File.Copy(Foto.Value, copia, true);

            // Both arguments are file URIs; the helper reports success by returning true.
            Assert.True(DRAROLIO.Jack.Mobile.Droid.FilesHelper.CopyExifRotation(Android.Net.Uri.FromFile(new Java.IO.File(Foto.Value)), Android.Net.Uri.FromFile(new Java.IO.File(copia))));
        }

        [Fact]
        public void Accepting_the_crop_saves_shows_and_uploads_the_moment()
        {
            AbrirRecorte();

            // Accepting the crop shows the saved moment with its share button in place of the
            // cropper.
            var screen = device.Run("click layAccept");
            Assert.Contains("image (ImageView) [file://" + Fotos + "/momento_", screen);
            Assert.Contains("btnShare", screen);
            Assert.DoesNotContain("cropImageView", screen);

            // Exactly one momento_*.jpg must exist, and the server's newest moment must carry the
            // hashtag and the same bytes as that file.
            var saved = Directory.GetFiles(Fotos, "momento_*.jpg");
            var last = new MomentosService(ServerFixture.Aplent).GetLastItem().Result;
            Assert.Single(saved);
            Assert.Equal("#SomosJack", last.mom_descripcion);
            using (var http = new HttpClient())
                Assert.Equal(File.ReadAllBytes(saved[0]), http.GetByteArrayAsync(last.image_url).Result);
        }

        [Fact]
        public void A_saved_moment_is_shared_with_its_hashtag_and_deleted_after_confirming()
        {
            AbrirRecorte();
            device.Run("click layAccept");
            // Up returns to the grid, whose item 0 is the moment just saved.
            device.Run("up");

            Assert.Contains("image (ImageView) [file://" + Fotos + "/momento_", device.Run("click recyclerView#0"));
            // The share intent carries the hashtag as text and the saved file as its stream.
            Assert.Contains("SEND type=image/* TEXT=#SomosJack STREAM=file://" + Fotos + "/momento_", device.Run("click btnShare"));
            device.Run("back");

            device.Run("click btnDelete");
            // Cancelar on the confirmation keeps the detail screen and the file.
            Assert.Contains("== MomentosDetalleActivity", device.Run("dialog Cancelar"));
            Assert.Contains("\"Eliminar imagen\" ¿Está seguro que desea eliminar la imagen?", device.Run("click btnDelete"));
            // Accepting deletes the file and returns to a grid that is empty again.
            var screen = device.Run("dialog Aceptar");
            Assert.Contains("emptyMessage (TextView) \"No hay momentos.", screen);
            Assert.Empty(Directory.GetFiles(Fotos));
        }

        [Fact]
        public void A_failed_generation_shows_its_message_and_keeps_the_cropper()
        {
            AbrirRecorte();
            // With the network off, generating the moment fails.
            device.Run("network off");

            var screen = device.Run("click layAccept");
            Assert.Contains("toast: Ocurrió un error al generar la imagen", screen);
            Assert.Contains("cropImageView (CropImageView)", screen);
            // The failure shows its message, the cropper stays on screen so the user can try
            // again, and the app does not crash.
            Assert.DoesNotContain("crash", screen);
        }
    }
}
