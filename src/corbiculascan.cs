/*
 * Runs a scan inside a dialog. The Scanning constructor builds a results list with file, virus and
 * delete-toggle columns, then starts ScanThread.Scan on a new thread. The worker reports each file
 * through OnScanEvent, which passes the name to the main loop for the label and progress bar, and
 * it enables the delete button once the scan finishes. Delete Selected removes the ticked files
 * and closes the dialog; Close aborts the worker first.
 */
using System;
using System.IO;
using System.Threading;
using Glade;
using Gnome;
using Gnome.Vfs;
using Gtk;
using ClamAv;

public class ScanEventArgs : EventArgs
{
	public string FileName;
	
	public ScanEventArgs (string FileName)
	{
		this.FileName = FileName;
	}
}

public delegate void ScanEventHandler (object o, ScanEventArgs args);
public delegate void ScanFinishedEventHandler (object o, EventArgs args);

public class Scanning {
	[Widget] Gtk.Dialog ScanningDialog;
	[Widget] Gtk.Label FileScannedLabel;
	[Widget] Gtk.ProgressBar ProgressBar;
	[Widget] Gtk.Button DeleteSelectedButton;
	
	[Widget] Gtk.Dialog ResultsDialog;
	[Widget] Gtk.TreeView ResultsTreeView;
	
	/// <summary>
	/// Written by the worker thread in OnScanEvent and read on the main loop in UpdateProgressBar;
	/// the label shows whichever name is current when the timeout runs.
	/// </summary>
	string FileName;
	
	Thread t;
	
	ListStore store;
	
	public Scanning (string Path, ref ListStore store)
	{
		Glade.XML gxml;
		gxml = new Glade.XML (null, "corbicula.glade", "ScanningDialog", "corbicula");
		gxml.Autoconnect (this);
		
		ResultsTreeView.HeadersVisible = true;
		
		TreeViewColumn FileColumn = new TreeViewColumn ();
		CellRendererText FileRenderer = new CellRendererText ();
		FileColumn.Title = "File";
		FileColumn.PackStart (FileRenderer, true);
		FileColumn.AddAttribute (FileRenderer, "text", 0);
		ResultsTreeView.AppendColumn (FileColumn);
		
		TreeViewColumn InfectionColumn = new TreeViewColumn ();
		CellRendererText InfectionRenderer = new CellRendererText ();
		InfectionColumn.Title = "Infected by";
		InfectionColumn.PackStart (InfectionRenderer, true);
		InfectionColumn.AddAttribute (InfectionRenderer, "text", 1);
		ResultsTreeView.AppendColumn (InfectionColumn);
		
		TreeViewColumn DeleteColumn = new TreeViewColumn ();
		CellRendererToggle DeleteRenderer = new CellRendererToggle ();
		DeleteRenderer.Activatable = true;
		DeleteRenderer.Toggled += new ToggledHandler (OnToggleToggled);
		DeleteColumn.Title = "Delete";
		DeleteColumn.PackStart (DeleteRenderer, true);
		DeleteColumn.AddAttribute (DeleteRenderer, "active", 2);
		ResultsTreeView.AppendColumn (DeleteColumn);
		
		// The view and the worker share the one store passed in, and its columns must be string,
		// string, bool to match these bindings.
		ResultsTreeView.Model = store;
		this.store = store;
		
		Config config = new Config ();
		int depth = config.RecursionDepth;
		
		ScanThread scanThread = new ScanThread (Path, depth, ref store);
		scanThread.ScanEvent += new ScanEventHandler (OnScanEvent);
		scanThread.ScanFinishedEvent += new ScanFinishedEventHandler (OnScanFinishedEvent);
		
		t = new Thread (new ThreadStart (scanThread.Scan));
		t.Start ();
	}
	
	/// <summary>
	/// Raised on the worker thread, so the button is made sensitive on the main loop.
	/// </summary>
	private void OnScanFinishedEvent (object o, EventArgs args)
	{
		Console.WriteLine ("Done!");
		Application.Invoke (delegate { DeleteSelectedButton.Sensitive = true; });
	}
	
	private void OnScanEvent (object o, ScanEventArgs args)
	{
		FileName = args.FileName;
		// A zero timeout runs UpdateProgressBar once on the main loop, because it returns false;
		// the worker never touches widgets directly.
		GLib.Timeout.Add (0, new GLib.TimeoutHandler (UpdateProgressBar));
	}
	
	private bool UpdateProgressBar ()
	{
		ProgressBar.Pulse ();
		FileScannedLabel.Text = FileName;
		return false;
	}
	
	private void OnToggleToggled (object o, ToggledArgs args)
	{
		TreeIter iter;
		
		// The toggled path arrives as a string; only that row's flag in column 2 is inverted.
		if (store.GetIter (out iter, new TreePath (args.Path))) {
			store.SetValue (iter, 2, !(bool)store.GetValue (iter, 2));
		}
	}
	
	private void DeleteInfectedFiles ()
	{
		// Enumerating the store yields each row as an object array indexed like its columns. Only
		// rows with the delete flag ticked are deleted, and a permission failure on one file is
		// logged without stopping the rest.
		foreach (object[] row in store) {
			if ((bool)row[2] == true) {
				try {
					System.IO.File.Delete ((string)row[0]);
				} catch (System.Security.SecurityException) {
					Console.WriteLine (row[0] + ": delete: Caused SecurityException!");
				} catch (UnauthorizedAccessException) {
					Console.WriteLine (row[0] + ": delete: Caused UnauthorizedAccessException!");
				} finally {
				}
			}
		}
	}
	
	private void OnDeleteSelectedButtonClicked (object o, EventArgs args)
	{
		DeleteInfectedFiles ();
		ScanningDialog.Destroy ();
	}
	
	private void OnCloseButtonClicked (object o, EventArgs args)
	{
		// Works whether or not the scan has finished; an aborted Scan never reaches
		// ScanFinishedEvent.
		t.Abort ();
		ScanningDialog.Destroy ();
	}
	
	private void OnHelpButtonClicked (object o, EventArgs args)
	{
		System.Diagnostics.Process.Start ("yelp", "");
	}
}
