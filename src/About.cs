using Glade;

/// <summary>
/// Shows the About dialog; the dialog lives on through GTK after this object is unused.
/// </summary>
public class About {
	public About ()
	{
		Glade.XML gxml;
		gxml = new Glade.XML (null, "corbicula.glade", "AboutDialog", "corbicula");
		gxml.Autoconnect (this);
	}
}
