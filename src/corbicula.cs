/*
 * Builds the main window, a tree view of places to scan: desktop, home, documents, GTK bookmarks
 * and mounted volumes. The list is rebuilt whenever a drive or volume comes or goes. Choosing Scan
 * opens a Scanning dialog for the selected row's local path with a new results store; other menu
 * items open preferences, help, translation and about. The Corbicula constructor runs the GNOME
 * main loop itself, so it returns only after the application quits.
 */
using System;
using System.IO;
using Gnome;
using Gnome.Vfs;
using Gtk;
using Glade;
using ClamAv;

public class MainClass {
	public static void Main (string[] args) {
		new Corbicula (args);
	}
}

public class Corbicula {
	[Widget] Gtk.TreeView ScanTargetTreeView;
	[Widget] Gtk.Image TranslateThisApplicationMenuItemImage;

	/// <summary>
	/// Rows hold the icon, display name and local path in columns 0 to 2; PopulateScanTargetStore
	/// replaces the whole store rather than editing it.
	/// </summary>
	ListStore store;

	public Corbicula (string[] args)
	{
		Program p = new Program ("Corbicula", "0.2", Modules.UI, args);

		Glade.XML gxml;
		gxml = new Glade.XML (null, "corbicula.glade", "CorbiculaWindow", "corbicula");
		gxml.Autoconnect (this);

		try {
			// A missing or unreadable image only leaves the menu item without its picture.
			TranslateThisApplicationMenuItemImage.Pixbuf = new Gdk.Pixbuf (@"/usr/share/pixmaps/lpi-translate.png");
		} catch (Exception) {
			// do nothing
		} finally {
		}
		
		ScanTargetTreeView.HeadersVisible = true;
		
		TreeViewColumn TargetIconColumn = new TreeViewColumn ();
		CellRenderer TargetIconRenderer = new CellRendererPixbuf ();
		TargetIconColumn.Title = "";
		TargetIconColumn.PackStart (TargetIconRenderer, true);
		// Indices in AddAttribute refer to store columns: 0 is the pixbuf, 1 the name and 2 the
		// path.
		TargetIconColumn.AddAttribute (TargetIconRenderer, "pixbuf", 0);
		ScanTargetTreeView.AppendColumn (TargetIconColumn);
		
		TreeViewColumn TargetColumn = new TreeViewColumn ();
		CellRenderer TargetRenderer = new CellRendererText ();
		TargetColumn.Title = "Target";
		TargetColumn.PackStart (TargetRenderer, true);
		TargetColumn.AddAttribute (TargetRenderer, "text", 1);
		ScanTargetTreeView.AppendColumn (TargetColumn);
		
		Config config = new Config ();
		
		// The path column is shown only when ShowUnixPath is set, but store column 2 is filled
		// either way because scanning reads it.
		if (config.ShowUnixPath == true) {
			TreeViewColumn WhereColumn = new TreeViewColumn ();
			CellRenderer WhereRenderer = new CellRendererText ();
			WhereColumn.Title = "Where";
			WhereColumn.PackStart (WhereRenderer, true);
			WhereColumn.AddAttribute (WhereRenderer, "text", 2);
			ScanTargetTreeView.AppendColumn (WhereColumn);
		}

		PopulateScanTargetStore (ref store);
		
		VolumeMonitor vm = VolumeMonitor.Get();
		vm.DriveConnected += new DriveConnectedHandler (OnDriveConnected);
		vm.DriveDisconnected += new DriveDisconnectedHandler (OnDriveDisconnected);
		vm.VolumeMounted += new VolumeMountedHandler (OnVolumeMounted);
		vm.VolumeUnmounted += new VolumeUnmountedHandler (OnVolumeUnmounted);

		// Blocks here running the main loop until Application.Quit is called.
		p.Run ();
	}

	/// <summary>
	/// Creates a new store on each call instead of clearing the old one, then points the tree view
	/// at it. The ref parameter writes the new store into the store field.
	/// </summary>
	private void PopulateScanTargetStore (ref ListStore store)
	{
		store = new ListStore (typeof (Gdk.Pixbuf), typeof (string), typeof (string));
		
		store.AppendValues (new Gdk.Pixbuf (@"/usr/share/icons/gnome/24x24/places/gnome-fs-desktop.png"), "Desktop", Environment.GetFolderPath (Environment.SpecialFolder.Personal) + "/Desktop");
		store.AppendValues (new Gdk.Pixbuf (@"/usr/share/icons/gnome/24x24/places/gnome-fs-home.png"), "Home Folder", Environment.GetFolderPath (Environment.SpecialFolder.Personal));
		
		// Documents is listed only if that folder exists, while Desktop is added without a check.
		if (System.IO.Directory.Exists (Environment.GetFolderPath (Environment.SpecialFolder.Personal) + "/Documents") == true) { 
			store.AppendValues (new Gdk.Pixbuf (@"/usr/share/icons/gnome/24x24/places/gnome-fs-directory.png"), "Documents", Environment.GetFolderPath (Environment.SpecialFolder.Personal) + "/Documents");
		}
		
		Bookmarks bookmarks = new Bookmarks ();
		// Each bookmark line is treated as a URI: its short name becomes the label and its local
		// path the scan target.
		foreach (string bookmark in bookmarks.BookmarkList) {
				store.AppendValues (new Gdk.Pixbuf(@"/usr/share/icons/gnome/24x24/places/gnome-fs-directory.png"), new Gnome.Vfs.Uri (bookmark).ExtractShortName (), Gnome.Vfs.Uri.GetLocalPathFromUri (bookmark));
		}
		
		VolumeMonitor vm = VolumeMonitor.Get ();
		Volume[] vl = vm.MountedVolumes;
		
		foreach (Volume v in vl) {
			// A volume is listed when it is mounted and its activation URI maps to the root path,
			// or when its parent directory is /media.
			if ((v.IsMounted == true && Gnome.Vfs.Uri.GetLocalPathFromUri (v.ActivationUri) == "/") || new Gnome.Vfs.Uri (v.ActivationUri).ExtractDirname () == "/media") {
				// A volume with exactly this display name is left out.
				if (v.DisplayName != "Root Volume (2)") {
					// The icon file name is built from the volume's icon name; a volume whose icon
					// has no PNG in this folder is listed without an icon.
					Gdk.Pixbuf Icon = null;
					try {
						Icon = new Gdk.Pixbuf (@"/usr/share/icons/gnome/24x24/devices/" + v.Icon + ".png");
					} catch (GLib.GException) {
						// do nothing
					} finally {
					}
					store.AppendValues (Icon, v.DisplayName, Gnome.Vfs.Uri.GetLocalPathFromUri (v.ActivationUri));
				}
			}
		}
		
		ScanTargetTreeView.Model = store;
	}
	
	private void OnCorbiculaWindowDeleteEvent (object o, DeleteEventArgs args)
	{
		Application.Quit ();
	}
	
	/// <summary>
	/// Each drive and volume event rebuilds the whole list from scratch.
	/// </summary>
	private void OnDriveConnected (object o, Gnome.Vfs.DriveConnectedArgs args)
	{
		PopulateScanTargetStore (ref store);
	}

	private void OnDriveDisconnected (object o, Gnome.Vfs.DriveDisconnectedArgs args)
	{
		PopulateScanTargetStore (ref store);
	}

	private void OnVolumeMounted (object o, Gnome.Vfs.VolumeMountedArgs args)
	{
		PopulateScanTargetStore (ref store);
	}

	private void OnVolumeUnmounted (object o, Gnome.Vfs.VolumeUnmountedArgs args)
	{
		PopulateScanTargetStore (ref store);
	}
	
	private void OnScanMenuItemActivate (object o, EventArgs args)
	{
		TreeModel model;
		TreeIter iter;
		
		// Nothing happens when no row is selected.
		if (ScanTargetTreeView.Selection.GetSelected (out model, out iter)) {
			// Column types match what ScanThread appends: file path, virus name and an unchecked
			// delete flag.
			ListStore lstore = new ListStore (typeof (string), typeof (string), typeof (bool));
			// Column 2 is the local path, not the display name.
			new Scanning ((string)model.GetValue (iter, 2), ref lstore);
		}
	}
	
	private void OnQuitMenuItemActivate (object o, EventArgs args)
	{
		Application.Quit ();
	}

	private void OnPreferencesMenuItemActivate (object o, EventArgs args)
	{
		new Preferences ();
	}
	
	private void OnContentsMenuItemActivate (object o, EventArgs args)
	{
		System.Diagnostics.Process.Start ("yelp", "");
	}

	private void OnTranslateThisApplicationMenuItemActivate (object o, EventArgs args)	
	{
		// Opens the translation page with gnome-open.
		System.Diagnostics.Process.Start ("gnome-open", "https://launchpad.net/products/corbicula/+translations");
	}
	
	private void OnAboutMenuItemActivate (object o, EventArgs args)
	{
		new About ();
	}
	
}
