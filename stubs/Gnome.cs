// Stand-in for gnome-sharp's Gnome.Program, which Debian no longer serves: it only starts Gtk
// and runs its main loop.
namespace Gnome {
	public enum Modules { UI }

	public class Program {
		public Program (string Name, string Version, Modules Module, string[] args)
		{
			Gtk.Application.Init (Name, ref args);
		}

		public void Run ()
		{
			Gtk.Application.Run ();
		}
	}
}
