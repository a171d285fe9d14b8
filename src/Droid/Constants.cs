/*
 * Holds the Android package name as a compile-time constant for shared use.
 */
namespace DRAROLIO.Jack.Mobile.Droid
{
    public static class Constants
    {
        public const string PACKAGE_NAME = "com.lorlator.lingo";
    }
}
