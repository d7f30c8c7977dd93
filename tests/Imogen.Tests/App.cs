/*
 * Wraps a shown MainForm for tests, reading its private fields and methods through the Ui
 * reflection helpers. Each App has its own temporary folder, used as the default folder. Dispose
 * clears the unsaved flag so closing asks nothing, then deletes the settings file and the folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Imogen.Tests
{
	/// <summary>
	/// The main window, started as Main starts it, with a folder of its own for test files.
	/// </summary>
	class App : IDisposable
	{
		public readonly MainForm Form = new MainForm();
		public readonly string Folder = Ui.TempFolder();

		public App()
		{
			Form.Show();
			// Processes pending messages so the form is ready before tests drive it.
			Application.DoEvents();
			MainForm.Settings._defaultFolder = Folder;
		}

		public ImageMapBox Map { get { return Ui.Get<ImageMapBox>(Form, "map"); } }
		public ImageAttributes ImageAttrs { get { return Ui.Get<ImageAttributes>(Form, "_imgAttrs"); } }
		public bool Unsaved { get { return Ui.Get<bool>(Form, "_unsavedChanges"); } }
		public string HtmlFile { get { return Ui.Get<string>(Form, "_htmlFile"); } }

		public bool Open(string file)
		{
			object[] args = { file, false };
			// The second parameter is a by-ref bool, so the lookup names it with MakeByRefType;
			// its output lands in args[1] and is ignored.
			return (bool) typeof(MainForm).GetMethod("TryToOpenFile", BindingFlags.NonPublic | BindingFlags.Instance, null,
				new Type[] { typeof(string), typeof(bool).MakeByRefType() }, null).Invoke(Form, args);
		}

		public string Write(string name, string text)
		{
			string file = Path.Combine(Folder, name);
			File.WriteAllText(file, text);
			return file;
		}

		public void Dispose()
		{
			Ui.Set(Form, "_unsavedChanges", false);
			Form.Dispose();
			File.Delete(Path.Combine(Application.StartupPath, "Settings.xml"));
			Directory.Delete(Folder, true);
		}
	}
}
