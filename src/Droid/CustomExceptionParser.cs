using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Android.Gms.Analytics;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class CustomExceptionParser : Java.Lang.Object, IExceptionParser
    {
        /// <summary>
        /// Called by Google Analytics when an uncaught exception is reported; the result becomes
        /// the crash description.
        /// </summary>
        public string GetDescription(string threadName, Throwable tValue)
        {
            //Extract essential information from the Throwable and 
            //return it as a String suitable for display in the developer console.
            return string.Format("Thread: {0}, Exception: {1}, Stacktrace: {2}",
                        threadName, tValue.Message, tValue.StackTrace);
        }

    }
}
