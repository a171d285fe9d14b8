/*
 * Describes one navigation menu entry: its title, icon resource, and the fragment and activity it
 * belongs to. The constructor does not set Id or Authorized, so they stay null and false until
 * assigned.
 */
namespace DRAROLIO.Jack.Mobile.Droid
{
	public class MenuItem
	{
		public MenuItem(string title, int icon, Android.Support.V4.App.Fragment fragment, BaseActivity activity)
		{
			Title = title;
			Icon = icon;
			Fragment = fragment;
			Activity = activity;
		}

		public string Id
		{
			get;
			set;
		}

		public string Title
		{
			get;
			set;
		}

		public int Icon
		{
			get;
			set;
		}

		public Android.Support.V4.App.Fragment Fragment
		{
			get;
			set;
		}

		public BaseActivity Activity
		{
			get;
			set;
		}

		public bool Authorized
		{
			get;
			set;
		}
	}
}
