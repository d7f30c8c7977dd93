using System;

namespace Imogen
{
	/// <summary>
	/// Most-recent-first list of file names, fixed size, null-padded at the end; matching ignores
	/// case.
	/// </summary>
	public class RecentFileList
	{
		int _capacity = 0;
		string[] _files = null;

		public RecentFileList(int capacity)
		{
			Capacity = capacity;
			Clear();
		}

		public RecentFileList(int capacity, string[] files) : this(capacity)
		{
			// List "foo;bar;doo" means that chronologically, "foo" is the most recent used file.
			if (files != null)
			{
				// Reverses the caller's array in place. The oldest is added first so the first
				// entry ends up at index 0.
				Array.Reverse(files);
				for (int i = 0; i < files.Length; i++)
					Add(files[i]);
			}
		}

		public int Capacity
		{
			get {return _capacity;}
			set
			{
				if (value < 0)
					throw new System.ArgumentException("Capacity must be at least 0");
				_capacity = value;
				
				// If we've already created _files, create a new array and copy everything over.
				if (_files != null)
				{
					// Copy whatever fits in the new capacity array.
					string[] temp = new string[_capacity];
					for (int i = 0; i < Math.Min(_files.Length, temp.Length); i++)
						temp[i] = _files[i];
					_files = temp;
				}
			}
		}

		public int Size
		{
			get { return GetSize(); }
		}

		public string[] Files
		{
			// A copy, including trailing null slots.
			get {return (string[])_files.Clone();}
		}

		public void Clear()
		{
			_files = new string[_capacity];
		}

		public void Add(string file)
		{
			// If we've already got it, move it to the front.
			Remove(file);

			// Shift everything down that we're going to end up keeping.
			for (int i = _capacity - 1; i > 0; i--)
				_files[i] = _files[i-1];

			// Place at the top of the zero-based list.
			if (_capacity > 0)
				_files[0] = file;
		}

		public void Remove(string file)
		{
			// Remove the file by shifting everything after it up, if it exists in the list.
			int index = Find(file);
			if (index > -1)
			{
				for (int i = index; i < _capacity - 1; i++)
					_files[i] = _files[i+1];
				// With capacity 0 this would index -1, but Find never matches then, so it is not
				// reached.
				_files[_capacity-1] = null;
			}
		}

		/// <summary>
		/// Case insensitive file find
		/// </summary>
		/// <param name="file">file name to look for</param>
		/// <returns>Index if found, else -1</returns>
		private int Find(string file)
		{
			if (file != null)
			{
				string check = file.ToLower();
				for (int i = 0; i < _capacity; i++)
					if (_files[i] != null)
						if (_files[i].ToLower() == check)
							return i;
			}
			return -1;
		}

		/// <summary>
		/// Get the number of files registered up to the first null files.  Eg., if you have 6 slots and have filled 3, this returns 3.
		/// </summary>
		/// <returns>Number of set files</returns>
		private int GetSize()
		{
			int retval = 0;
			for (int i = 0; i < _capacity; i++)
			{
				// Counts only up to the first empty slot, since the list stays packed at the
				// front.
				if (_files[i] == null)
					break;
				retval++;
			}
			return retval;
		}
	}
}
