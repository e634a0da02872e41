/*
 * Shows the preferences dialog, loads the recursion depth from Config into its spin button and
 * writes each change straight back.
 */
using System;
using Gtk;
using Glade;

public class Preferences {
	private Config config;
	
	[Widget] Dialog PreferencesDialog;
	
	[Widget] SpinButton RecursionDepthSpinButton;
	
	public Preferences()
	{
		Glade.XML gxml;
		gxml = new Glade.XML (null, "corbicula.glade", "PreferencesDialog", "corbicula");
		// Autoconnect fills the [Widget] fields, so RecursionDepthSpinButton can be used only
		// after this call.
		gxml.Autoconnect (this);	
		
		config = new Config ();
		
		RecursionDepthSpinButton.Value = config.RecursionDepth;
	}
		
	public void OnRecursionDepthSpinButtonChanged (object o, EventArgs args)
	{
		config.RecursionDepth = RecursionDepthSpinButton.ValueAsInt;
	}
	
	public void OnCloseButtonClicked (object o, EventArgs args)
	{
		PreferencesDialog.Destroy ();
	}
}
