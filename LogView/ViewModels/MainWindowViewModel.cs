/*
 * Holds the lines of the watched log file and keeps them in step with the file on disk.
 * StartIntervalReading reads the whole file once, turns it into Line objects coloured by the first
 * matching highlight key, and starts a 100 ms timer. On each tick the file's last write time is
 * compared with the one from the last read; on any change the whole file is reread and the list
 * rebuilt. After each batch of lines, LineAdded is raised when AutoScroll is on. ReadNewText
 * offers a second way to read, following a byte cursor instead of rereading everything.
 */
using LogView.Models;
using LogView.Extentions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using TordaVex.Models;

namespace LogView.ViewModels
{
    public class MainWindowViewModel : ObservableObject
    {
        #region Fields
        private Dictionary<string, Color> highlightDictionary;
        /// <summary>
        /// Snapshot of the dictionary's keys taken by the setter; its order is the matching
        /// priority, and it must be set before any lines are added.
        /// </summary>
        private List<string> highlightKeys;
        private DispatcherTimer timer;
        private string filePath;
        private bool autoScroll;
        /// <summary>
        /// Byte offset where ReadNewText continues reading; lastFileLength is the length it last
        /// saw.
        /// </summary>
        private long fileCursor;
        private long lastFileLength = 0;
        /// <summary>
        /// Write time recorded at the last successful full read, compared by IsFileModified.
        /// </summary>
        private DateTime lastEditTime;
        #endregion

        #region Events
        public event EventHandler LineAdded; 
        #endregion

        #region Constructors
        public MainWindowViewModel()
        {
            Lines = new ObservableCollection<Line>();
            timer = new DispatcherTimer();
            // A DispatcherTimer ticks on the dispatcher thread, so ticks may change Lines
            // directly.
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += Timer_Tick;
        }
        #endregion

        #region Properties
        public ObservableCollection<Line> Lines { get; set; }
        public bool IsAttached { get; set; } = false;
        public Dictionary<string,Color> HighlightDictionary
        { 
            get => highlightDictionary;
            set
            {
                highlightDictionary = value;
                // Later changes to the dictionary are not seen by matching until it is assigned
                // again.
                highlightKeys = highlightDictionary.Keys.ToList();
            }
        }
        public bool AutoScroll
        {
            get => autoScroll;
            set
            {
                autoScroll = value;
                NotifyPropertyChanged("AutoScroll");
            }
        }
        public string FilePath
        {
            get => filePath;
            set
            {
                filePath = value;
                NotifyPropertyChanged("FilePath");
                // FilePathTrimmed is computed from filePath, so its change is announced here as
                // well.
                NotifyPropertyChanged("FilePathTrimmed");
            }
        }
        public string FilePathTrimmed
        {
            get
            {
                // Paths over 30 characters lose their first half: a 40-character path becomes
                // "......." followed by its last 20 characters.
                if (filePath.Length > 30)
                {
                    string half = FilePath.Substring(0, filePath.Length / 2);
                    return FilePath.Replace(half, ".......");
                }
                else
                    return FilePath;
            }
        }
        #endregion

        #region Methods
        private string ReadEntireFile()
        {
            // The write time is taken before reading, so a change made during the read is seen on
            // the next tick. It is kept only once the read succeeds, so a failed read is retried.
            var editTime = File.GetLastWriteTime(FilePath);
            var text = File.ReadAllText(FilePath);
            lastEditTime = editTime;
            return text;
        }
        private void AddToLinesList(string text)
        {
            List<string> lines = GetLines(text);
            foreach (string line in lines)
            {
                // The first key the line contains, ignoring case, picks its color.
                var matchingString = line.ContainsWhich(highlightKeys);
                if (matchingString == null)
                {
                    Lines.Add(new Line(line));
                    continue;
                }
                Color col = HighlightDictionary[matchingString];
                Lines.Add(new Line(line, col));
            }
            // Raised once per batch, not per line.
            if(AutoScroll)LineAdded?.Invoke(this, new EventArgs());
        }
        private void ClearAndAddToLinesList(string text)
        {
            // The whole list is rebuilt, so truncation or edits in the middle of the file show up
            // too.
            Lines.Clear();
            AddToLinesList(text);
        }
        public void StartIntervalReading()
        {
            // With no file the timer never starts and IsAttached stays false.
            if (string.IsNullOrEmpty(FilePath)) return;
            var text = ReadEntireFile();
            AddToLinesList(text);
            timer.Start();
            IsAttached = true;
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Each tick only reads the write time unless the file changed; any exception, such
                // as the file being locked by its writer, is dropped and the next tick tries
                // again.
                if (!IsFileModified()) return;
                var text = ReadEntireFile();
                ClearAndAddToLinesList(text);
            }
            catch (Exception)
            {
            }
        }
        private string ReadNewText()
        {
            byte[] buffer;
            using (var fs = File.OpenRead(FilePath))
            {
                // Returns null while the write time still equals the one from the last full read.
                if (!IsFileModified()) return null;

                long newFileLength = fs.Length;
                // A file that did not grow, for example after being truncated, is taken as new:
                // the list is cleared and its whole content returned.
                if (newFileLength <= lastFileLength)
                {
                    Lines.Clear();

                    byte[] b = new byte[fs.Length];
                    fs.Read(b, 0, b.Length);
                    lastFileLength = fs.Length;
                    fileCursor = fs.Length;
                    return Encoding.ASCII.GetString(b);
                }

                // Otherwise only the bytes from the cursor to the end are read; for a file grown
                // from 100 to 150 bytes with the cursor at 100, 50 bytes are read.
                long fileLenToRead = newFileLength - fileCursor;
                buffer = new byte[fileLenToRead];
                fs.Seek(fileCursor, SeekOrigin.Begin);
                fs.Read(buffer, 0, buffer.Length);
                fileCursor = fs.Position;
                lastFileLength = newFileLength;
            }
            // The bytes are decoded as ASCII.
            return Encoding.ASCII.GetString(buffer);
        }
        private bool IsFileModified()
        {
            DateTime newModDate = File.GetLastWriteTime(FilePath);
            TimeSpan span = newModDate - lastEditTime;
            // Any difference counts, so an older timestamp after the file is replaced is also a
            // change.
            return span != TimeSpan.Zero;
        }
        private List<string> GetLines(string text)
        {
            // Splits on Environment.NewLine; text ending with a newline yields a final empty line,
            // so "a\r\nb\r\n" gives "a", "b" and "".
            string[] split = text.Split(new string[] {Environment.NewLine }, StringSplitOptions.None);
            return split.ToList();
        } 
        #endregion
    }
}
