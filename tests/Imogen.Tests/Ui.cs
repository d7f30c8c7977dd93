using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Imogen.Tests
{
	/// <summary>
	/// Drives the program's forms as a user would: private handlers by reflection, and modal
	/// dialogs (message boxes included) answered from a timer while they run.
	/// </summary>
	static class Ui
	{
		const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		static Ui()
		{
			// Mono's file dialogs remember their last folder in the user's home; the tests' folders
			// are deleted, so that memory is kept apart.
			Set(typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig+MWFConfigInstance"), "full_file_name",
				Path.Combine(Path.GetTempPath(), "imogen-tests-mwf_config"));
		}

		public static T Get<T>(object o, string field)
		{
			Type t = o as Type ?? o.GetType();
			for (; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, ANY);
				if (f != null)
					return (T) f.GetValue(o is Type ? null : o);
			}
			throw new MissingFieldException(field);
		}

		public static void Set(object o, string field, object value)
		{
			Type t = o as Type ?? o.GetType();
			t.GetField(field, ANY).SetValue(o is Type ? null : o, value);
		}

		public static object Call(object o, string method, params object[] args)
		{
			Type t = o as Type ?? o.GetType();
			foreach (MethodInfo m in t.GetMethods(ANY))
				if (m.Name == method && m.GetParameters().Length == args.Length)
					try
					{
						return m.Invoke(o is Type ? null : o, args);
					}
					catch (TargetInvocationException ex)
					{
						throw ex.InnerException;
					}
			throw new MissingMethodException(method);
		}

		/// <summary>Clicks a form's button, or a menu item, as a user would.</summary>
		public static void Click(object owner, string field)
		{
			object c = Get<object>(owner, field);
			if (c is Button)
				((Button) c).PerformClick();
			else
				((MenuItem) c).PerformClick();
		}

		/// <summary>
		/// Runs action; each modal dialog it opens, in turn, is handed to the next answer.
		/// Returns the texts of the dialogs seen (a message box's message, else the form's title).
		/// </summary>
		public static List<string> Answer(Action action, params Action<Form>[] answers)
		{
			Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
			List<string> seen = new List<string>();
			HashSet<Form> known = new HashSet<Form>();
			foreach (Form f in Application.OpenForms)
				known.Add(f);
			Timer timer = new Timer();
			timer.Interval = 20;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f.Visible && f.Modal && !known.Contains(f))
					{
						known.Add(f);
						seen.Add(Text(f));
						Action<Form> answer = queue.Count > 0 ? queue.Dequeue() : Press("OK");
						f.BeginInvoke(new MethodInvoker(delegate { answer(f); }));
						break;
					}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Stop();
				timer.Dispose();
			}
			Assert.Empty(queue);
			return seen;
		}

		/// <summary>
		/// Runs action and returns the pop-up menu it shows, closed again as a user would with Esc.
		/// </summary>
		public static Menu PopUpMenu(Action action)
		{
			Menu menu = null;
			Type hwndType = typeof(Form).Assembly.GetType("System.Windows.Forms.Hwnd");
			// The menu's own loop runs no WinForms timers, so a thread watches for it.
			System.Threading.Thread watcher = new System.Threading.Thread(delegate()
			{
				while (menu == null)
				{
					System.Threading.Thread.Sleep(20);
					foreach (object hwnd in new System.Collections.ArrayList(Get<System.Collections.Hashtable>(hwndType, "windows").Values))
					{
						Control c = Control.FromHandle((IntPtr) hwndType.GetProperty("Handle").GetValue(hwnd, null));
						if (c != null && c.GetType().Name == "PopUpWindow" && menu == null)
						{
							Menu shown = Get<Menu>(c, "menu");
							c.BeginInvoke(new MethodInvoker(delegate { Call(Get<object>(shown, "tracker"), "Deactivate"); }));
							menu = shown;
						}
					}
				}
			});
			watcher.IsBackground = true;
			watcher.Start();
			action();
			return menu;
		}

		/// <summary>Presses the button with this text (mnemonic ignored) on a dialog.</summary>
		public static Action<Form> Press(string text)
		{
			return delegate(Form f)
			{
				Button button = Find<Button>(f, b => b.Text.Replace("&", "") == text);
				// A dialog without that button is closed, so a test fails instead of waiting.
				if (button != null)
					button.PerformClick();
				else
					f.Close();
			};
		}

		/// <summary>Types a file name into a file dialog and presses Open or Save.</summary>
		public static Action<Form> ChooseFile(string file)
		{
			return delegate(Form f)
			{
				// The dialog lists its folder in the background first.
				for (int i = 0; i < 30; i++)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(10);
				}
				Find<ComboBox>(f, c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
				Find<Button>(f, b => b.Text == "Open" || b.Text == "Save").PerformClick();
			};
		}

		public static string Text(Form f)
		{
			FieldInfo msg = f.GetType().GetField("msgbox_text", ANY);
			return msg != null ? (string) msg.GetValue(f) : f.Text;
		}

		public static T Find<T>(Control parent, Predicate<T> match) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				if (c is T && match((T) c))
					return (T) c;
				T found = Find(c, match);
				if (found != null)
					return found;
			}
			return null;
		}

		public static void Mouse(ImageMapBox map, string handler, MouseButtons button, Point p, int clicks)
		{
			Call(map, handler, Get<PictureBox>(map, "pic"), new MouseEventArgs(button, clicks, p.X, p.Y, 0));
		}

		/// <summary>
		/// A press at from, the cursor moved to to, and a release there: a drag, or a click when
		/// from is to. The map extends the shape being drawn to the cursor when it paints.
		/// </summary>
		public static void Drag(ImageMapBox map, Point from, Point to)
		{
			Cursor.Position = map.PointToScreen(from);
			Mouse(map, "pic_MouseDown", MouseButtons.Left, from, 1);
			Cursor.Position = map.PointToScreen(to);
			Get<PictureBox>(map, "pic").Refresh();
			Mouse(map, "pic_MouseUp", MouseButtons.Left, to, 1);
		}

		/// <summary>
		/// Puts a program of this name first on PATH that records each call's arguments, a line a
		/// call, in the returned file.
		/// </summary>
		public static string Recorder(string folder, string name)
		{
			string bin = Path.Combine(folder, "bin");
			Directory.CreateDirectory(bin);
			string log = Path.Combine(folder, name + ".log");
			string program = Path.Combine(bin, name);
			File.WriteAllText(program, "#!/bin/sh\necho \"$@\" >> '" + log + "'\n");
			System.Diagnostics.Process.Start("chmod", "+x " + program).WaitForExit();
			Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
			return log;
		}

		/// <summary>Waits for a started program to record its call, and returns its lines.</summary>
		public static string[] Recorded(string log)
		{
			for (int i = 0; i < 200 && (!File.Exists(log) || new FileInfo(log).Length == 0); i++)
				System.Threading.Thread.Sleep(10);
			return File.ReadAllLines(log);
		}

		public static string TempFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "imogen-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>Writes a plain image of the given size.</summary>
		public static string Image(string folder, string name, int width, int height)
		{
			string file = Path.Combine(folder, name);
			using (Bitmap bmp = new Bitmap(width, height))
			{
				using (Graphics g = Graphics.FromImage(bmp))
					g.Clear(Color.LightBlue);
				bmp.Save(file, name.EndsWith(".bmp") ? System.Drawing.Imaging.ImageFormat.Bmp : System.Drawing.Imaging.ImageFormat.Png);
			}
			return file;
		}
	}
}
