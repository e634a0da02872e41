/*
 * Reads and writes the application's settings in GConf under /apps/corbicula, and returns a
 * built-in default when a key is absent or holds a value of another type.
 */
using System;
using GConf;

public class Config {
	private Client client;
	
	public Config ()
	{
		client = new Client();
	}
	
	private static string KEY_BASE = "/apps/corbicula";
	
	private static string KEY_RECURSION_DEPTH = "/recursion_depth";
	private static int KEY_RECURSION_DEPTH_DEFAULT = 32;
	
	public int RecursionDepth {
		get {
			try {
				// The full key is KEY_BASE plus the suffix, /apps/corbicula/recursion_depth; a
				// missing key and a non-int value both yield 32.
				return (int) client.Get (KEY_BASE + KEY_RECURSION_DEPTH);
			} catch (GConf.NoSuchKeyException) {
				return KEY_RECURSION_DEPTH_DEFAULT;
			} catch (InvalidCastException) {
				return KEY_RECURSION_DEPTH_DEFAULT;
			} finally {
			}
		}
		
		set {
			// Writes straight through to GConf; this class keeps no cached copy.
			client.Set (KEY_BASE + KEY_RECURSION_DEPTH, value);
		}
	}

	private static string KEY_SHOW_UNIX_PATH = "/show_unix_path";
	private static bool KEY_SHOW_UNIX_PATH_DEFAULT = false;

	public bool ShowUnixPath {
		get {
			try {
				return (bool) client.Get (KEY_BASE + KEY_SHOW_UNIX_PATH);
			} catch (GConf.NoSuchKeyException) {
				return KEY_SHOW_UNIX_PATH_DEFAULT;
			} catch (InvalidCastException) {
				return KEY_SHOW_UNIX_PATH_DEFAULT;
			} finally {
			}
		}

		set {
			client.Set (KEY_BASE + KEY_SHOW_UNIX_PATH, value);
		}
	}
}
