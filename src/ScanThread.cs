/*
 * Walks a directory tree on a worker thread. It scans each regular file with ClamAv, reports every
 * scanned file through ScanEvent and appends infected ones to the shared results store.
 * ScanFinishedEvent fires once the whole walk returns.
 */
using System;
using System.IO;
using Glade;
using Gnome;
using Gnome.Vfs;
using Gtk;
using ClamAv;

public class ScanThread {
	private string Path;
	private int Depth;
	
	private ListStore store;
	
	public ScanThread (string Path, int Depth, ref ListStore store)
	{
		this.Path = Path;
		this.Depth = Depth;
		this.store = store;
	}
	
	public event ScanEventHandler ScanEvent;
	public event ScanFinishedEventHandler ScanFinishedEvent;
	
	public void Scan ()
	{
		ScanPath (Path, Depth, ref store);
		
		ScanFinishedEvent (this, new EventArgs ());
	}
	
	/// <summary>
	/// Depth is the number of levels still allowed below Path. With Depth 1, Path's files and its
	/// direct subdirectories' files are scanned; the recursive call with Depth 0 lists deeper
	/// directories but does not enter them. Each call builds and disposes its own ClamAv.
	/// </summary>
	public void ScanPath (string Path, int Depth, ref ListStore store)
	{
		Console.WriteLine (Path);
		
		ClamAv.ClamAv clamav = new ClamAv.ClamAv ();
		
		try {
			// These are exact string matches, so only these paths themselves are skipped.
			if (Path != "/dev" && Path != "/.dev" && Path != "/proc" && Path != "/sys") {
				foreach (string file in System.IO.Directory.GetFiles (Path)) {
					try {
						Mono.Unix.UnixFileSystemInfo fi = Mono.Unix.UnixFileSystemInfo.GetFileSystemEntry (file);
						
						// Device nodes, FIFOs, sockets and symbolic links are passed over, so only
						// regular files are handed to the scanner.
						if (fi.IsBlockDevice == false && fi.IsCharacterDevice == false && fi.IsFifo == false && fi.IsSymbolicLink == false && fi.IsSocket == false) {
							
							Console.WriteLine (file);
							ScanEvent (this, new ScanEventArgs (file));
							
							string VirusName;
							if (clamav.ScanFile (file, out VirusName)) {
								// The store is shown in the dialog, so rows are added on the main loop.
								Application.Invoke (delegate { this.store.AppendValues (file, VirusName, false); });
							}
						}
					} catch (ClamAvException e) {
						// A file that fails is logged and the loop goes on to the next one.
						Console.WriteLine (file + " Caused: " + e.Message);
					} catch (UnauthorizedAccessException e) {
						Console.WriteLine (file + " Caused: " + e.Message);
					} finally {
					}
				}
				
				try {
					foreach (string dir in System.IO.Directory.GetDirectories(Path)) {
						Console.WriteLine (dir + " - " + Depth);
						
						if (Depth > 0) {
							ScanPath (dir, Depth - 1, ref store);
						}
					}
				} catch (UnauthorizedAccessException e) {
					Console.WriteLine (Path + " Caused: " + e.Message);
				} finally {
				}
			}
		} finally {
			clamav.Dispose ();
		}
	}
}
