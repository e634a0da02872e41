/*
 * Tests that drive the program's GTK windows, its GConf settings and its ClamAv scanner against
 * real files in the home folder. Gtk is started once for the fixture. Widgets are reached by name
 * through Find, which searches every toplevel window. RunUntil runs the main loop by hand, so that
 * work queued from the scan thread and from timeouts takes effect. Tree builds the file sets that
 * are scanned, and only its .com files carry the EICAR test string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Gtk;
using NUnit.Framework;

[TestFixture]
public class CorbiculaTests {
	const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
	static string Home = Environment.GetFolderPath (Environment.SpecialFolder.Personal);

	[TestFixtureSetUp]
	public void Init ()
	{
		Application.Init ();
	}

	/// <summary>
	/// Searches depth-first through a widget and all its descendants, matching on Widget.Name, and
	/// returns the first match or null.
	/// </summary>
	static Widget Find (Widget w, string Name)
	{
		if (w.Name == Name)
			return w;
		if (w is Container)
			foreach (Widget c in ((Container) w).AllChildren) {
				Widget f = Find (c, Name);
				if (f != null)
					return f;
			}
		return null;
	}

	/// <summary>
	/// Gives null once a window has been destroyed, which the tests use to check that a dialog
	/// closed.
	/// </summary>
	static Widget Find (string Name)
	{
		foreach (Window w in Window.ListToplevels ()) {
			Widget f = Find (w, Name);
			if (f != null)
				return f;
		}
		return null;
	}

	/// <summary>
	/// Runs every pending GTK event every 10 ms until Done holds or 30 seconds pass. Done is tested
	/// only after the first pass, so a Done that always returns true still empties the queue once.
	/// </summary>
	static void RunUntil (Func<bool> Done)
	{
		DateTime End = DateTime.Now.AddSeconds (30);
		do {
			Thread.Sleep (10);
			while (Application.EventsPending ())
				Application.RunIteration ();
		} while (!Done () && DateTime.Now < End);
	}

	/// <summary>
	/// Example: Tree ("depth", "a/b/deep.com") makes Home/depth/a/b and writes the EICAR string to
	/// deep.com, while a name such as "clean.txt" gets the text "clean". It returns Home/depth.
	/// </summary>
	static string Tree (string Name, params string[] Files)
	{
		string Root = Path.Combine (Home, Name);
		foreach (string f in Files) {
			Directory.CreateDirectory (Path.GetDirectoryName (Path.Combine (Root, f)));
			File.WriteAllText (Path.Combine (Root, f), f.EndsWith (".com") ? Eicar : "clean");
		}
		return Root;
	}

	[Test]
	public void MainWindowListsTargetsAndQuits ()
	{
		// The %20 in this bookmark must come out as a space in the row "My Files=/srv/My Files".
		File.WriteAllText (Path.Combine (Home, ".gtk-bookmarks"), "file:///srv/My%20Files\n");
		List<string> Rows = new List<string> ();
		// The assertion after the constructor relies on this timeout firing inside the main loop
		// the constructor runs. It reads the rows and then quits through the menu so that the
		// constructor returns, and returning false makes it run only once.
		GLib.Timeout.Add (500, delegate {
			foreach (object[] row in (ListStore) ((TreeView) Find ("ScanTargetTreeView")).Model)
				Rows.Add (row[1] + "=" + row[2]);
			((MenuItem) Find ("QuitMenuItem")).Activate ();
			return false;
		});
		new Corbicula (new string[0]);
		// Only the first four rows are checked, in order. Each row is column 1, "=", then column
		// 2.
		Assert.AreEqual (new string[] { "Desktop=" + Home + "/Desktop", "Home Folder=" + Home, "My Files=/srv/My Files", "Root Volume=/" }, Rows.GetRange (0, 4).ToArray ());
	}

	[Test]
	public void MissingBookmarksFileGivesEmptyList ()
	{
		// A bookmarks path that does not exist gives an empty list rather than an exception.
		Assert.AreEqual (0, new Bookmarks (Path.Combine (Home, "none")).BookmarkList.Count);
	}

	[Test]
	public void ConfigDefaultsWrongTypeAndStoredValue ()
	{
		Config config = new Config ();
		Assert.IsFalse (config.ShowUnixPath);
		// Stores a string under the int key, and the next read must fall back to the default of
		// 32.
		new GConf.Client ().Set ("/apps/corbicula/recursion_depth", "deep");
		Assert.AreEqual (32, config.RecursionDepth);
		config.RecursionDepth = 7;
		// A fresh Config reads 7, so the setter has written through to GConf and did not only keep
		// the value in memory.
		Assert.AreEqual (7, new Config ().RecursionDepth);
	}

	[Test]
	public void PreferencesStoresRecursionDepth ()
	{
		new Preferences ();
		SpinButton Spin = (SpinButton) Find ("RecursionDepthSpinButton");
		Assert.AreEqual (new Config ().RecursionDepth, Spin.ValueAsInt);
		Spin.Value = Spin.Value + 2;
		// The new value is stored as soon as the spin button changes, before the dialog closes.
		Assert.AreEqual (Spin.ValueAsInt, new Config ().RecursionDepth);
		((Button) Find ("PreferencesCloseButton")).Click ();
		Assert.IsNull (Find ("PreferencesDialog"));
	}

	[Test]
	public void AboutClosesOnResponse ()
	{
		new About ();
		((Dialog) Find ("AboutDialog")).Respond (ResponseType.Cancel);
		Assert.IsNull (Find ("AboutDialog"));
	}

	[Test]
	public void ScanFindsInfectedFilesWithinDepth ()
	{
		string Root = Tree ("depth", "top.com", "clean.txt", "a/mid.com", "a/b/deep.com");
		ListStore store = new ListStore (typeof (string), typeof (string), typeof (bool));
		// A dangling link that the scan must pass over without failing.
		new Mono.Unix.UnixSymbolicLinkInfo (Root + "/gone.com").CreateSymbolicLinkTo (Root + "/none");
		ScanThread scan = new ScanThread (Root, 1, ref store);
		List<string> Scanned = new List<string> ();
		bool Finished = false;
		scan.ScanEvent += delegate (object o, ScanEventArgs args) { Scanned.Add (args.FileName); };
		scan.ScanFinishedEvent += delegate { Finished = true; };
		scan.Scan ();
		// A Done that is already true just flushes the store rows and events the scan queued.
		RunUntil (delegate { return true; });
		List<string> Found = new List<string> ();
		foreach (object[] row in store)
			Found.Add (row[0] + "=" + row[1]);
		Found.Sort ();
		Assert.AreEqual (new string[] { Root + "/a/mid.com=Eicar-Test-Signature.UNOFFICIAL", Root + "/top.com=Eicar-Test-Signature.UNOFFICIAL" }, Found.ToArray ());
		// With depth 1, top.com, clean.txt and a/mid.com are scanned, deep.com two levels down is
		// not, and the dangling link raises no ScanEvent.
		Assert.AreEqual (3, Scanned.Count);
		Assert.IsTrue (Finished);
	}

	[Test]
	public void DeleteSelectedRemovesTickedFileOnly ()
	{
		string Root = Tree ("delete", "x.com", "y.com");
		ListStore store = new ListStore (typeof (string), typeof (string), typeof (bool));
		Scanning scan = new Scanning (Root, ref store);
		Button Delete = (Button) Find ("DeleteSelectedButton");
		// The worker only queues the button's change; the main loop makes it.
		((Thread) typeof (Scanning).GetField ("t", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (scan)).Join ();
		Assert.IsFalse (Delete.Sensitive);
		// Waits until both found files are listed and the button has been enabled.
		RunUntil (delegate { return Delete.Sensitive && store.IterNChildren () == 2; });
		TreeIter iter;
		store.GetIterFirst (out iter);
		string Ticked = (string) store.GetValue (iter, 0);
		// Ticks column 2 of the first row only, so Delete must remove that one file and leave the
		// other.
		store.SetValue (iter, 2, true);
		Delete.Click ();
		Assert.IsFalse (File.Exists (Ticked));
		Assert.AreEqual (1, Directory.GetFiles (Root).Length);
		Assert.IsNull (Find ("ScanningDialog"));
	}

	[Test]
	public void ScanFileReportsVirusCleanAndMissing ()
	{
		string Root = Tree ("single", "v.com", "c.txt");
		string VirusName;
		ClamAv.ClamAv clamav = new ClamAv.ClamAv ();
		try {
			Assert.IsTrue (clamav.ScanFile (Root + "/v.com", out VirusName));
			Assert.AreEqual ("Eicar-Test-Signature.UNOFFICIAL", VirusName);
			Assert.IsFalse (clamav.ScanFile (Root + "/c.txt", out VirusName));
			Assert.IsNull (VirusName);
			// A missing file throws instead of reporting clean.
			Assert.Throws<ClamAv.FileOpenException> (delegate { clamav.ScanFile (Root + "/none", out VirusName); });
		} finally {
			// Disposing in finally releases the scanner even when an assertion fails.
			clamav.Dispose ();
		}
	}
}
