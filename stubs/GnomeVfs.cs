// Stand-in for gnome-vfs-sharp, which Debian no longer serves: volumes are read from
// /proc/mounts and drives from /sys/block, and the monitor polls both every two seconds.
using System;
using System.Collections.Generic;
using System.IO;

namespace Gnome.Vfs {
	public class DriveConnectedArgs : EventArgs {}
	public class DriveDisconnectedArgs : EventArgs {}
	public class VolumeMountedArgs : EventArgs {}
	public class VolumeUnmountedArgs : EventArgs {}
	public delegate void DriveConnectedHandler (object o, DriveConnectedArgs args);
	public delegate void DriveDisconnectedHandler (object o, DriveDisconnectedArgs args);
	public delegate void VolumeMountedHandler (object o, VolumeMountedArgs args);
	public delegate void VolumeUnmountedHandler (object o, VolumeUnmountedArgs args);

	public class Uri {
		string Path;

		public Uri (string TextUri)
		{
			Path = System.Uri.UnescapeDataString (new System.Uri (TextUri).AbsolutePath).TrimEnd ('/');
		}

		public string ExtractShortName ()
		{
			return Path == "" ? "/" : System.IO.Path.GetFileName (Path);
		}

		public string ExtractDirname ()
		{
			return Path == "" ? "/" : System.IO.Path.GetDirectoryName (Path);
		}

		/// <summary>
		/// Null for a URI that is not a local file.
		/// </summary>
		public static string GetLocalPathFromUri (string TextUri)
		{
			System.Uri u = new System.Uri (TextUri);
			return u.IsFile ? u.LocalPath : null;
		}
	}

	public class Volume {
		public bool IsMounted = true;
		public string ActivationUri;
		public string DisplayName;
		public string Icon;
	}

	public class VolumeMonitor {
		static VolumeMonitor Monitor;

		public event DriveConnectedHandler DriveConnected;
		public event DriveDisconnectedHandler DriveDisconnected;
		public event VolumeMountedHandler VolumeMounted;
		public event VolumeUnmountedHandler VolumeUnmounted;

		List<string> Mounts = MountPoints (), Drives = BlockDevices ();

		public static VolumeMonitor Get ()
		{
			if (Monitor == null) {
				Monitor = new VolumeMonitor ();
				GLib.Timeout.Add (2000, new GLib.TimeoutHandler (Monitor.Poll));
			}
			return Monitor;
		}

		static List<string> BlockDevices ()
		{
			return new List<string> (Directory.GetFileSystemEntries ("/sys/block"));
		}

		static List<string> MountPoints ()
		{
			List<string> l = new List<string> ();
			foreach (string line in File.ReadAllLines ("/proc/mounts"))
				l.Add (line.Split (' ')[1].Replace ("\\040", " "));
			return l;
		}

		public Volume[] MountedVolumes {
			get {
				List<Volume> l = new List<Volume> ();
				List<string> Names = new List<string> ();
				foreach (string m in MountPoints ()) {
					Volume v = new Volume ();
					v.ActivationUri = new System.Uri ("file://" + m).AbsoluteUri;
					v.Icon = m == "/" ? "gnome-dev-harddisk" : "gnome-dev-removable";
					string Name = m == "/" ? "Root Volume" : System.IO.Path.GetFileName (m);
					Names.Add (Name);
					int Count = Names.FindAll (delegate (string n) { return n == Name; }).Count;
					v.DisplayName = Count > 1 ? Name + " (" + Count + ")" : Name;
					l.Add (v);
				}
				return l.ToArray ();
			}
		}

		bool Changed (List<string> Old, List<string> New)
		{
			return New.Exists (delegate (string s) { return !Old.Contains (s); });
		}

		/// <summary>
		/// Each event fires at most once per poll, however many drives or mounts changed, and its
		/// args carry no drive or volume. GnomeVfs instead raises one event per drive or volume and
		/// passes that object along.
		/// </summary>
		bool Poll ()
		{
			List<string> NewMounts = MountPoints ();
			List<string> NewDrives = BlockDevices ();
			if (Changed (Drives, NewDrives) && DriveConnected != null)
				DriveConnected (this, new DriveConnectedArgs ());
			if (Changed (NewDrives, Drives) && DriveDisconnected != null)
				DriveDisconnected (this, new DriveDisconnectedArgs ());
			if (Changed (Mounts, NewMounts) && VolumeMounted != null)
				VolumeMounted (this, new VolumeMountedArgs ());
			if (Changed (NewMounts, Mounts) && VolumeUnmounted != null)
				VolumeUnmounted (this, new VolumeUnmountedArgs ());
			Mounts = NewMounts;
			Drives = NewDrives;
			return true;
		}
	}
}
