/*
 * Coordinator layout behavior that accepts every nested scroll and logs the vertical deltas before
 * deferring to the base handling.
 */
using System;

using Android.Content;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Util;
using Android.Views;

namespace DRAROLIO.Jack.Mobile.Droid
{
    /// <summary>
    /// The registered Java name lets layout XML refer to this behavior.
    /// </summary>
    [Register ("drarolio.jack.mobile.droid.CustomHeaderBehavior")]
    public class CustomHeaderBehavior : CoordinatorLayout.Behavior
    {
        public CustomHeaderBehavior (Context context, IAttributeSet attrs) : base (context, attrs)
        {
        }

        public override bool OnStartNestedScroll (CoordinatorLayout coordinatorLayout, Java.Lang.Object child, View directTargetChild, View target, int nestedScrollAxes)
        {
            // Accepting regardless of axis makes OnNestedScroll fire for each nested scroll event.
            return true;
        }

        public override void OnNestedScroll (CoordinatorLayout coordinatorLayout, Java.Lang.Object child, View target, int dxConsumed, int dyConsumed, int dxUnconsumed, int dyUnconsumed)
        {
            Log.Info("FCK", "dY Consumed: " + dyConsumed + "dY Unconsumed: " + dyUnconsumed);
            
            base.OnNestedScroll (coordinatorLayout, child, target, dxConsumed, dyConsumed, dxUnconsumed, dyUnconsumed);
        }
    }
}
