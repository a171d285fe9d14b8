using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Graphics;

namespace DRAROLIO.Jack.Mobile.Droid
{
	public partial class MomentosDetalleActivity
	{
		/// <summary>
		/// Makes the moment from the cropped image: drawn at the display size with the
		/// institution's overlay on top, saved among the app's photos, its share text (the
		/// hashtag) kept under its file name, and sent to the moments service. Returns the saved
		/// file's Uri.
		/// </summary>
		async Task<Android.Net.Uri> GenerateImage(Bitmap bm)
		{
			var momento = await servicioMomentos.GetMomentosInfo();

			var imagen = Bitmap.CreateBitmap(imageWidth, imageHeight, Bitmap.Config.Argb8888);
			var canvas = new Canvas(imagen);
			var area = new Rect(0, 0, imageWidth, imageHeight);
			canvas.DrawBitmap(bm, null, area, null);
			if (!string.IsNullOrEmpty(momento.OverlayUrl))
			{
				using (var http = new HttpClient())
				using (var overlay = FilesHelper.DecodeSampledBitmap(await http.GetStreamAsync(momento.OverlayUrl), imageWidth, imageHeight))
					canvas.DrawBitmap(overlay, null, area, null);
			}

			var file = filesHelper.NewPhoto();
			using (var stream = new FileStream(file.AbsolutePath, FileMode.Create))
				imagen.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
			imagen.Recycle();

			Settings.AppSettings.AddOrUpdateValue(file.Name, momento.Hashtag ?? "");

			// The stream stays open until the request is sent.
			using (var stream = System.IO.File.OpenRead(file.AbsolutePath))
				await servicioMomentos.AddMomento(momento.Hashtag, file.Name, stream);

			return Android.Net.Uri.FromFile(file);
		}
	}
}
