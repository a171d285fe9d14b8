/*
 * Plain data holder for one momento record: an integer, a description, a date, image and overlay
 * URLs, and a hashtag.
 */
namespace DRAROLIO.Jack.Mobile
{
	using System;

	public class Momento
	{
		#region Properties
		public int mom_consecutivoP { get; set; }

		public string mom_descripcion { get; set; }

		public DateTime mom_fecha { get; set; }

		public string image_url { get; set; }

		public string OverlayUrl { get; set; }

		public string Hashtag { get; set; }
		#endregion
	}
}
