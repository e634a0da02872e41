// Stand-in for gconf-sharp, which Debian no longer serves: only the members that src/ calls,
// handed on to Debian's real GConf (libgconf-2-4), so values persist as gconftool-2 sees them.
using System;
using System.Runtime.InteropServices;

namespace GConf {
	public class NoSuchKeyException : Exception {
		public NoSuchKeyException (string Key) : base (Key) {}
	}

	public class Client {
		const string Library = "libgconf-2.so.4";

		[DllImport (Library)] static extern IntPtr gconf_client_get_default ();
		[DllImport (Library)] static extern IntPtr gconf_client_get (IntPtr client, string key, IntPtr err);
		[DllImport (Library)] static extern int gconf_value_get_int (IntPtr value);
		[DllImport (Library)] static extern bool gconf_value_get_bool (IntPtr value);
		[DllImport (Library)] static extern IntPtr gconf_value_get_string (IntPtr value);
		[DllImport (Library)] static extern void gconf_value_free (IntPtr value);
		[DllImport (Library)] static extern bool gconf_client_set_int (IntPtr client, string key, int val, IntPtr err);
		[DllImport (Library)] static extern bool gconf_client_set_bool (IntPtr client, string key, bool val, IntPtr err);
		[DllImport (Library)] static extern bool gconf_client_set_string (IntPtr client, string key, string val, IntPtr err);

		// GConfValueType, the first field of a GConfValue.
		const int TypeString = 1, TypeInt = 2, TypeBool = 4;

		IntPtr Handle = gconf_client_get_default ();

		/// <summary>
		/// Returns the stored int, bool or string; other types come back as null.
		/// </summary>
		public object Get (string Key)
		{
			IntPtr Value = gconf_client_get (Handle, Key, IntPtr.Zero);
			if (Value == IntPtr.Zero)
				throw new NoSuchKeyException (Key);
			try {
				switch (Marshal.ReadInt32 (Value)) {
					case TypeInt: return gconf_value_get_int (Value);
					case TypeBool: return gconf_value_get_bool (Value);
					case TypeString: return Marshal.PtrToStringAnsi (gconf_value_get_string (Value));
					default: return null;
				}
			} finally {
				gconf_value_free (Value);
			}
		}

		public void Set (string Key, object Value)
		{
			if (Value is int)
				gconf_client_set_int (Handle, Key, (int) Value, IntPtr.Zero);
			else if (Value is bool)
				gconf_client_set_bool (Handle, Key, (bool) Value, IntPtr.Zero);
			else
				gconf_client_set_string (Handle, Key, Value.ToString (), IntPtr.Zero);
		}
	}
}
