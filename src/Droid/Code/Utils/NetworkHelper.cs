/*
 * Reports whether the device has a connected network. It checks Wi-Fi first and asks about the
 * mobile network only when Wi-Fi is not connected. Each check gets the connectivity service from
 * the application context and answers false when that service or its network info is unavailable.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace DRAROLIO.Jack.Mobile.Droid.Code.Utils
{
    /// <summary>
    /// Clase que contiene metodos para verificar el estado de la red
    /// </summary>
    public static class NetworkHelper
    {
        public static bool NetworkConnected()
        {
            bool hayConexion = false;
            // Wi-Fi is checked first, so a connected Wi-Fi answers true without querying the
            // mobile network.
            hayConexion = ConexionWifi();
            if (!hayConexion)
            {
                hayConexion = ConexionRedMovil();
            }
            return hayConexion;
        }
        public static bool ConexionWifi()
        {
            ConnectivityManager connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
            if (connectivityManager != null)
            {
                NetworkInfo wifiInfo = connectivityManager.GetNetworkInfo(ConnectivityType.Wifi);
                // A null NetworkInfo means this device has no network of that type, which counts
                // as not connected.
                return wifiInfo != null && wifiInfo.IsConnected;
            }
            return false;
        }

        public static bool ConexionRedMovil()
        {
            ConnectivityManager connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
            if (connectivityManager != null)
            {
                NetworkInfo movilInfo = connectivityManager.GetNetworkInfo(ConnectivityType.Mobile);
                return movilInfo != null && movilInfo.IsConnected;
            }
            return false;
        }
    }
}
