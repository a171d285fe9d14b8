/*
 * Registers a receiver for GCM message, registration and retry intents, accepted only from senders
 * holding the c2dm SEND permission. It hands them to PushHandlerService through the PushSharp base
 * class and declares a log tag and a sender id list as public static members.
 */
using Android.App;
using Android.Content;

namespace DRAROLIO.Jack.Mobile.Droid
{
	[BroadcastReceiver(Permission="com.google.android.c2dm.permission.SEND")]
	[IntentFilter(new string[]{"com.google.android.c2dm.intent.RECEIVE"}, Categories=new string[]{ "com.example.pushapp" })]
	[IntentFilter(new string[]{"com.google.android.c2dm.intent.REGISTRATION"}, Categories=new string[]{ "com.example.pushapp" })]
	[IntentFilter(new string[]{"com.google.android.gcm.intent.RETRY"}, Categories=new string[]{ "com.example.pushapp" })]
	public class PushHandlerBroadcastReceiver : PushSharp.Client.PushHandlerBroadcastReceiverBase<PushHandlerService> {
		public const string TAG = "PushSharp-GCM";
		public static string[] SENDER_IDS = new string[] { "YOUR_GCM_SENDER_ID" };
	}
}
