/*
 * Holds app-wide statics (image loader, data service, personalization data, identifier), a lazily
 * created analytics tracker and push registration. The constructor enables exception and activity
 * tracking through the tracker. OnCreate swaps the reporter's parser, builds Picasso and registers
 * for push. Initialize must run before DataService is used.
 */
using System;
using Android.App;
using Android.Gms.Analytics;
using Android.Graphics.Drawables;
using Android.Runtime;
using PushSharp.Client;
using Squareup.Picasso;

namespace DRAROLIO.Jack.Mobile.Droid
{
    [Application(Debuggable = false)]
    public class JackApplication : Application
    {
        Tracker mTracker;

        public static Squareup.Picasso.Picasso PicassoInstance { get; private set; }
        public static DataService DataService { get; set; }
        
        public static String AplentId { get; private set; }
        public static PersonalizacionAplicacion InfoPersonalizacion { get; set; }

        public JackApplication(IntPtr handle, JniHandleOwnership ownerShip)
			: base(handle, ownerShip)
        {
            DefaultTracker.EnableExceptionReporting(true);
            DefaultTracker.EnableAutoActivityTracking(true);
        }

        /// <summary>
        /// An AggregateException is flattened and each inner exception is reported on its own. Any
        /// other exception is sent once as a non-fatal hit, using its inner exception when it has
        /// one, one level deep only. For example, an aggregate of A (wrapping B) and C sends B and
        /// C.
        /// </summary>
        public void LogException(Exception exception)
        {
            if (exception is AggregateException)
            {
                foreach (var e in ((AggregateException)exception).Flatten().InnerExceptions)
                    LogException(e);
            }
            else
            {
                Exception ex = exception;
                if (ex.InnerException != null)
                    ex = ex.InnerException;

                DefaultTracker.Send(new HitBuilders.ExceptionBuilder()
                    .SetFatal(false)
                    .SetDescription(new CustomExceptionParser().GetDescription(Java.Lang.Thread.CurrentThread().Name, Java.Lang.Throwable.FromException(ex)))
                    .Build());
            }
        }

        public override void OnCreate()
        {
            base.OnCreate();

            var handler = Java.Lang.Thread.DefaultUncaughtExceptionHandler;

            // EnableExceptionReporting in the constructor is what installs an ExceptionReporter as
            // the default handler. The parser is replaced only when that handler is found here.
            if (handler is ExceptionReporter)
                ((ExceptionReporter)handler).ExceptionParser = new CustomExceptionParser();

            PicassoInstance = new Picasso.Builder(this).Build();
            RegisterForPush();
        }
        
        public Tracker DefaultTracker
        {
            get 
            {
                if (mTracker == null)
                {
                    var analytics = GoogleAnalytics.GetInstance(this);
                    mTracker = analytics.NewTracker("UA-XXXXXXXX-X");
                }
                return mTracker;
            }
        }
        
        /// <summary>
        /// Sets the identifier and creates DataService from it. DataService stays null until this
        /// runs and is replaced on each call.
        /// </summary>
        public static void Initialize(String aplentId)
        {
            AplentId = aplentId;
            DataService = new DataService(AplentId);
        }

        void RegisterForPush()
        {
            // Any exception from the device check, the manifest check or registration is
            // discarded, so start-up goes on without push.
            try 
            { 
                PushClient.CheckDevice(this);
                PushClient.CheckManifest(this);
                PushClient.Register(this, PushHandlerBroadcastReceiver.SENDER_IDS);
            }
            catch 
            {
            }
        }
    }
}
