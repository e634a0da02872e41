/*
 * Shows the about dialog loaded from the Glade file and destroys it on any response.
 */
using Glade;
using Gtk;

public class About {
	[Widget] AboutDialog AboutDialog;

	public About ()
	{
		Glade.XML gxml;
		gxml = new Glade.XML (null, "corbicula.glade", "AboutDialog", "corbicula");
		gxml.Autoconnect (this);
	}

	public void OnAboutDialogResponse (object o, ResponseArgs args)
	{
		AboutDialog.Destroy ();
	}
}
