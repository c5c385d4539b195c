/*
 * Holds a tile's display settings and one Execute callback; dropped text, dropped files and Start
 * calls all pass their input string, or null, to that callback.
 */
using System;
using System.Windows;

namespace NCollector.Model
{
    public class TileModel
    {
        public string Title { get; set; }
        public string ToolTip { get; set; }
        public Action<string> Execute { get; set; }
        public string ImageResource { get; set; }
        public bool AllowDrop { get; set; }

        public void ItemDropped(DragEventArgs e)
        {
            // Text takes precedence, so when text and files are dropped together only the text is
            // used.
            if (e.Data.GetDataPresent(typeof(string)))
            {
                string url = (string)e.Data.GetData(typeof(string));
                Start(url);
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] filenames = (e.Data.GetData(DataFormats.FileDrop, true) as string[]);
                // Only the first of several dropped files is passed on; an empty or missing list
                // does nothing.
                if (filenames != null && filenames.Length > 0)
                {
                    Start(filenames[0]);
                }
            }
        }

        public void Start()
        {
            Execute(null);
        }
        public void Start(string input)
        {
            Execute(input);
        }


    }
}
