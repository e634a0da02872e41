/*
 * Reads a bookmarks file line by line into a list of strings, using the hidden bookmarks file in
 * the user's home folder when no name is given.
 */
using System;
using System.IO;
using System.Collections;

public class Bookmarks {
	private string FileName;
	
	public Bookmarks ()
	{
		FileName = Environment.GetFolderPath (Environment.SpecialFolder.Personal) + "/.gtk-bookmarks";
	}
	
	public Bookmarks (string FileName)
	{
		this.FileName = FileName;
	}
	
	/// <summary>
	/// Reads the file again on each get; a missing file gives an empty list instead of an
	/// exception.
	/// </summary>
	public ArrayList BookmarkList {
		get {
			ArrayList a = new ArrayList ();
			
			try {
				string LineRead;
				
				FileStream FileHandle = new FileStream (FileName, FileMode.Open, FileAccess.Read);
				StreamReader StreamHandle = new StreamReader (FileHandle);
				
				while((LineRead = StreamHandle.ReadLine ()) != null) {
					a.Add (LineRead);
				}
				
				StreamHandle.Close ();
				FileHandle.Close ();
			} catch (FileNotFoundException) {
				// do nothing
			} finally {
			}
			
			return a;
		}
	}
}
