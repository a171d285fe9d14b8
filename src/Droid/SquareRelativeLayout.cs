/*
 * Provides a relative layout that always measures as a square whose side follows the width it is
 * given.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace DRAROLIO.Jack.Mobile.Droid
{
	public class SquareRelativeLayout : RelativeLayout
	{
		public SquareRelativeLayout(Context context)
			: base(context)
		{
		}

		public SquareRelativeLayout(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		public SquareRelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr)
			: base(context, attrs, defStyleAttr)
		{
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			// Passing the width spec as the height spec makes the measured height follow the
			// width, so the layout stays square.
			base.OnMeasure(widthMeasureSpec, widthMeasureSpec);
		}
	}
}
