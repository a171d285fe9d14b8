/*
 * Provides one EvaluacionesDetalleEstudianteFragment per student page. The page count is fixed at
 * construction, and each position becomes the fragment's student index.
 */
using System;

using Android.Support.V4.App;
using Android.Runtime;
using Android.Content;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class EvaluacionesPagerAdapter : FragmentPagerAdapter
    {
        private int count;

        public EvaluacionesPagerAdapter(FragmentManager fm, int count) : base(fm)
        {
            this.count = count;
        }

        public override int Count
        {
            get { return count; }
        }

        public override Fragment GetItem(int position)
        {
            return EvaluacionesDetalleEstudianteFragment.NewInstance(position);
        }

        /// <summary>
        /// The pager calls this for each live page on NotifyDataSetChanged. Re-rendering here and
        /// keeping the base result refreshes the fragments in place without recreating them.
        /// </summary>
        public override int GetItemPosition(Java.Lang.Object objectValue)
        {
            ((EvaluacionesDetalleEstudianteFragment)objectValue).Update();
            return base.GetItemPosition(objectValue);
        }
    }
}
