/*
 * Holds the user's preferences and reads and writes them as XML through one shared XmlSerializer.
 * Load returns the deserialized instance, and Save writes this one over the given file. The
 * constructor runs Clear, and deserialization starts from that constructed object, so any field
 * absent from the file keeps its default. Two properties carry state held elsewhere: the
 * recent-file list is stored as a string array, and the page template is read from and written to
 * HtmlGenerator's static template.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace Imogen
{
      [Serializable()]
      public class Settings
      {
            public const int DEFAULT_MAX_RECENT_FILES = 8;

            /// <summary>
            /// Left out of the XML; its files are written and read through
            /// RecentFileList_Serialised instead.
            /// </summary>
            [XmlIgnoreAttribute()]
            public RecentFileList _recentFiles;
            public Size _windowSize;
            public Point _windowLocation;
            public bool _windowMaximised;
            public int _maxRecentFiles;

            /// <summary>
            /// One flag per Msg value, indexed by the value's position; true means that message is
            /// hidden.
            /// </summary>
            public bool[] _dontShowAgain;

            public bool _useCustomBrowser;
            public string _customBrowser;
            public string _customParams;
            public string _customHtml;

            public bool _favourRelativeImagePath;
            public string _defaultFolder;
            public bool _noBorderByDefault;
            public bool _wordWrapHtml;
            public bool _omitZeroTabIndexes;
            public int _tempChecksum;

            /// <summary>
            /// Setting this changes HtmlGenerator's static template for the whole program, not just
            /// this object; each \n becomes \r\n, so "a\nb" is stored as "a\r\nb".
            /// </summary>
            public string PageTemplate_Serialised { get { return HtmlGenerator.PageTemplate; } set { HtmlGenerator.PageTemplate = value.Replace("\n", "\r\n"); } }
            /// <summary>
            /// The rebuilt list takes whatever _maxRecentFiles holds at the moment this setter
            /// runs.
            /// </summary>
            public string[] RecentFileList_Serialised { get { return _recentFiles.Files; } set { _recentFiles = new RecentFileList(_maxRecentFiles, value); } }

            private const string DEFAULT_ALTERNATE_BROWSER = "notepad.exe";

            [XmlIgnoreAttribute()]
            private static XmlSerializer _serializer = new XmlSerializer(typeof(Settings));

            public Settings()
            {
                  Clear();
            }

            /// <summary>
            /// Window size, location and maximised state, _customHtml and _tempChecksum are left as
            /// they are.
            /// </summary>
            public void Clear()
            {
                  _maxRecentFiles = DEFAULT_MAX_RECENT_FILES;
                  _recentFiles = new RecentFileList(_maxRecentFiles);
                  _dontShowAgain = new bool[Enum.GetValues(typeof(Msg)).Length];
                  _useCustomBrowser = false;
                  _customBrowser = DEFAULT_ALTERNATE_BROWSER;
                  _customParams = SettingsForm.PAGE_FILE_PLACEHOLDER;
                  _defaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                  _favourRelativeImagePath = true;
                  _noBorderByDefault = true;
                  _wordWrapHtml = false;
                  _omitZeroTabIndexes = true;
            }

            public static Settings Load(string file)
            {
                  Settings settings = new Settings();

                  using (System.IO.StreamReader reader = new System.IO.StreamReader(file))
                  {
                        settings = (Settings)_serializer.Deserialize(reader);
                        reader.Close();
                  }

                  return settings;
            }

            public void Save(string file)
            {
                  using (System.IO.StreamWriter writer = new System.IO.StreamWriter(file))
                  {
                        _serializer.Serialize(writer, this);
                        writer.Close();
                  }
            }
      }
}
