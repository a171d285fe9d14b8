/*
 * Supplies the attendance pages: a fixed count set at construction, and a new
 * InasistenciasDetalleFragment for each position. When the activity notifies a data change, each
 * live fragment reloads itself from GetItemPosition. The base result keeps the page where it is,
 * so no fragment is recreated.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using DRAROLIO.Jack.Mobile.Droid.Code.Evaluaciones.Tabs;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class InasistenciasPagerAdapter : FragmentPagerAdapter
    {
        private int count;

        public InasistenciasPagerAdapter(Android.Support.V4.App.FragmentManager fm, int count) : base(fm)
        {
            this.count = count;
        }

        public override int Count
        {
            get { return count; }
        }

        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            return InasistenciasDetalleFragment.NewInstance(position);
        }

        public override int GetItemPosition(Java.Lang.Object objectValue)
        {
            ((InasistenciasDetalleFragment)objectValue).Update();
            return base.GetItemPosition(objectValue);
        }
    }
}
