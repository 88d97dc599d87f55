/*
 * Shows positive and negative training sample images in two list views, lets the user add, copy
 * and remove them, and writes them back to a working folder. Files arrive from a folder reload, a
 * drop or a paste. AddImages trims them to the per-list limit, splits them into chunks of 50 and
 * queues the chunks on the matching SamplesViewItem. A 100 ms UI timer then loads one chunk per
 * list on each tick until both queues are empty, and raises changed at that point if anything was
 * modified. SampleView wraps the control for the dynamic layout, and SArray supplies the clamped
 * sub-array helper used for chunking and trimming.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;



using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Label = System.Windows.Forms.Label;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Logging;



namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Control that displays the positive and negative training samples
    /// </summary>
    public class SampleViewControl: UserControl
    {
        /// <summary>
        /// SamplesViewItem
        /// </summary>
        /// <remarks>Constructor</remarks>
        /// <param name="listview">Listview</param>
        /// <param name="label">Label</param>
        /// <param name="imagesize">Image size</param>
        /// <param name="formatloading">Format while loading</param>
        /// <param name="formatfinished">Format when loading is finished</param>
        public class SamplesViewItem
        {
            /// <summary>
            /// MAX_NUMBER_OF_TRAINING_SAMPLES
            /// </summary>
            private const int MAX_NUMBER_OF_TRAINING_SAMPLES = 1024;

            /// <summary>
            /// label
            /// </summary>
            private Label label;
            
            /// <summary>
            /// imagesize
            /// </summary>
            private Size imagesize;
            
            /// <summary>
            /// listview
            /// </summary>
            public ListView listview;
            
            /// <summary>
            /// numImages
            /// </summary>
            private int numImages = 0;
                        
            /// <summary>
            /// queuedImages
            /// </summary>
            private int queuedImages = 0;

            /// <summary>
            /// formatloading
            /// </summary>
            private string formatloading;

            /// <summary>
            /// formatfinished
            /// </summary>
            private string formatfinished;
            
            /// <summary>
            /// loadqueue
            /// </summary>
            public Queue<string[]> loadqueue = new Queue<string[]>();

            /// <summary>
            /// SamplesViewItem
            /// </summary>
            /// <param name="listview">Listview</param>
            /// <param name="label">Label</param>
            /// <param name="imagesize">Image size</param>
            /// <param name="formatloading">Format while loading</param>
            /// <param name="formatfinished">Format when loading is finished</param>
            public SamplesViewItem(ListView listview, Label label, Size imagesize, string formatloading, string formatfinished)
            {
                // imagesize is a Size struct, so this item keeps its own copy, and the size fixed
                // while loading never reaches the owner's field.
                this.listview = listview;
                this.label = label;
                this.imagesize = imagesize;
                this.formatloading = formatloading;
                this.formatfinished = formatfinished;
                // Reset zeroes the counts and the copied size and writes the finished-format
                // label, so a new item shows zero samples.
                Reset();
            }
            
            /// <summary>
            /// Reset
            /// 
            /// Resets the reference to the loaded images
            /// </summary>
            public void Reset()
            {
                // numImages and queuedImages are guarded by the list view lock, which setLabel and
                // LoadImages also take, because Reset can be called off the UI thread.
                lock (listview)
                {
                    numImages = 0;
                    queuedImages = 0;
                }
                setLabel();
                // Clearing the queue drops chunks that have not been loaded yet. A LoadImages call
                // already running stops at its next file, because it finds numImages at zero.
                lock (loadqueue)
                {
                    loadqueue.Clear();
                }
                // A width and height of zero mean no size is fixed yet, and the next image loaded
                // sets it.
                imagesize.Width = 0;
                imagesize.Height = 0;
            }

            /// <summary>
            /// cropToMaxNumberOfFiles
            /// </summary>
            public string[] cropToMaxNumberOfFiles(string[] files)
            {
                // Only items already in the list count toward the 1024 limit, not files still
                // waiting in the queue. Example: with 1000 items and 50 files, remaining is 24 and
                // the first 24 files are kept. With 1024 or more items the result is null, which
                // AddImages treats as nothing to add.
                string[] new_files = files;
                int remaining = MAX_NUMBER_OF_TRAINING_SAMPLES - listview.Items.Count;
                if (remaining < files.Length)
                {
                    if (remaining > 0)
                    {
                        new_files = SArray.SubArray<string>(files, 0, remaining);
                    }
                    else
                    {
                        return null;
                    }
                }
                return new_files;
            }

            /// <summary>
            /// setLabel
            /// </summary>
            public void setLabel(int addImages = 0)
            {
                // Can be called from any thread. Off the label's thread it posts itself to that
                // thread with the same argument and returns at once.
                if (label.InvokeRequired)
                {
                    var task = new EventHandler((i, v) =>
                    {
                        setLabel(addImages);
                    });
                    label.BeginInvoke(task);
                }
                else
                {
                    int c = 0;
                    lock (listview)
                    {
                        // A positive argument records newly queued files, and the total becomes
                        // loaded items plus everything still queued. Example: 100 items and a call
                        // with 50 give queuedImages 50 and numImages 150. Zero only refreshes the
                        // text from the stored total.
                        if (addImages > 0)
                        {
                            queuedImages += addImages;
                            numImages = listview.Items.Count + queuedImages;
                        }
                        else if (addImages < 0)
                        {
                            // A negative argument, passed after removal, resets the total to the
                            // current item count; its size is not used.
                            numImages = listview.Items.Count;
                        }
                        // The total is copied under the lock so the text below is formatted from a
                        // single value.
                        c = numImages;
                    }
                    // While the total exceeds the loaded items, the loading format gets the loaded
                    // count and the total (100 and 150 in the example above). Otherwise the
                    // finished format gets the total only.
                    if (c > listview.Items.Count)
                    {
                        label.Text = string.Format(formatloading, listview.Items.Count, c);
                    }
                    else
                    {
                        label.Text = string.Format(formatfinished, c);
                    }
                }
            }

            /// <summary>
            /// LoadImages
            /// </summary>
            public void LoadImages()
            {
                // Called from the timer tick only when this queue is non-empty; Dequeue on an
                // empty queue would throw.
                string[] images;
                lock (loadqueue)
                {
                    images = loadqueue.Dequeue();
                }
                // Large icons are needed because the pictures go into LargeImageList.
                listview.View = View.LargeIcon;
                ImageList imagelist = listview.LargeImageList;

                // Without an image list the dequeued chunk is discarded.
                if (imagelist == null) return;
                // A size fixed by an earlier chunk is applied to the image list again before
                // adding.
                if (imagesize.Width > 0 && imagesize.Height > 0)
                {
                    imagelist.ImageSize = imagesize;
                }
                listview.BeginUpdate();
                // Sized for the whole chunk. Only the first newn slots get filled, and the array
                // is trimmed afterwards.
                ListViewItem[] newitems = new ListViewItem[images.Length];
                int newn = 0;
                // With the NoVideo restriction set, items are still created and counted, but no
                // picture is added to the image list.
                bool readImages = (Settings.Settings.Restrictions & Settings.Settings.RestrictionFlags.NoVideo) == 0;
                int errors = 0;
                foreach (string path in images)
                {
                    // A null entry ends the chunk, and the rest of the chunk still leaves the
                    // queued count below.
                    if (path == null) break;
                    lock (listview)
                    {
                        // Reset sets numImages to zero, so a reset during loading ends the chunk
                        // here.
                        if(numImages == 0)
                        {
                            break;
                        }
                    }
                    try
                    {
                        // Only paths that are not folders and end in "tif" are accepted. Anything
                        // else counts as an error, which lowers the displayed total.
                        FileAttributes attr = File.GetAttributes(path);
                        if ((!attr.HasFlag(FileAttributes.Directory)) && path.EndsWith("tif"))
                        {
                            bool setImageSize = false;
                            System.Drawing.Image image = null;
                            using (var fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                            {
                                // The file is decoded here only to read its size; the picture
                                // shown is read from the file again through AddFromFile below.
                                image = System.Drawing.Image.FromStream(fs, false, false);
                            }
                            if (image == null)
                            {
                                errors++;
                                continue;
                            }
                            // The first image with a positive size fixes the size for this list.
                            // Example: a 64x128 sample means every later sample in this list must
                            // be exactly 64x128.
                            if (imagesize.Width <= 0 && imagesize.Height <= 0 && image.Width > 0 && image.Height > 0)
                            {
                                setImageSize = true;

                                imagesize.Width = image.Width;
                                imagesize.Height = image.Height;
                            }
                            // Images of any other size are counted as errors and left out.
                            if(image.Width == imagesize.Width && image.Height == imagesize.Height)
                            {
                                newitems[newn] = new ListViewItem();
                                // The index is the image list count before the picture is added,
                                // so it points at the picture added next. The item's Name holds
                                // the full path, which copying, dragging and saving read back.
                                newitems[newn].ImageIndex = imagelist.Images.Count;
                                newitems[newn].Name = path;

                                newn++;
                                // The image list takes the new size here, before its first picture
                                // goes in.
                                if(setImageSize)
                                {
                                    imagelist.ImageSize = imagesize;
                                }
                                if (readImages)
                                {
                                    Narbware.Imagelist.AddFromFile(path, imagelist);
                                }
                            }
                            else
                            {
                                Console.WriteLine("ERROR: " + image.Width.ToString() + "!=" + imagesize.Width.ToString() + "||" + image.Height.ToString() + "!=" + imagesize.Height.ToString());
                                errors++;
                            }
                            image.Dispose();
                        }
                        else
                        {
                            errors++;
                        }
                    }
                    catch (Exception e)
                    {
                        Log("Error while read image " + path + ": " + e.Message);
                        errors++;
                    }
                }
                // Rejected files lower the total, and the whole chunk leaves the queued count.
                // Example: a chunk of 50 with 3 rejects changes the total from 150 to 147 and
                // queued from 50 to 0, and after 47 items are added to 100 the label shows the
                // finished count 147.
                lock (listview)
                {
                    numImages -= errors;
                    queuedImages -= images.Length;
                }
                ListViewItem[] newitems2 = newitems;
                // Trimmed so AddRange receives no null entries.
                if (newn < images.Length)
                {
                    newitems2 = SArray.SubArray<ListViewItem>(newitems, 0, newn);
                }
                listview.Items.AddRange(newitems2);
                listview.EndUpdate();
                setLabel();
            }
        }
        
        /// <summary>
        /// LoadTask
        /// </summary>
        public class LoadTask
        {
            /// <summary>
            /// images
            /// </summary>
            public string[] images;

            /// <summary>
            /// LoadTask
            /// </summary>
            /// <param name="files">Files to load</param>
            public LoadTask(string[] files)
            {
                // The array is kept as given, without copying.
                images = files;
            }
        }
        
        /// <summary>
        /// m_parent
        /// </summary>
        private SampleView m_parent;
        
        /// <summary>
        /// m_loadTimer
        /// </summary>
        private System.Windows.Forms.Timer m_loadTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// m_loadqueue
        /// </summary>
        private Queue<LoadTask> m_loadqueue = new Queue<LoadTask>();
        
        /// <summary>
        /// allowedDropEffect
        /// </summary>
        private const DragDropEffects allowedDropEffect = DragDropEffects.Copy;

        /// <summary>
        /// lastDropObject
        /// </summary>
        private DataObject lastDropObject;

        /// <summary>
        /// lastsource
        /// </summary>
        private ListView lastsource;

        /// <summary>
        /// samples
        /// </summary>
        private SampleViewControl.SamplesViewItem[] samples = new SampleViewControl.SamplesViewItem[2];
        
        /// <summary>
        /// imagesize
        /// </summary>
        private Size imagesize = new Size(0, 0);

        /// <summary>
        /// stepsize
        /// </summary>
        private const int stepsize = 50;

        /// <summary>
        /// modified
        /// </summary>
        private bool modified;

        /// <summary>
        /// m_editSettings
        /// </summary>
        private bool m_editSettings = true;

        /// <summary>
        /// FileListChanged
        /// </summary>
        public delegate void FileListChanged();

        /// <summary>
        /// changed
        /// </summary>
        public event FileListChanged changed;

        /// <summary>
        /// SendChangedEvent
        /// </summary>
        private void SendChangedEvent()
        {
            // With no subscriber the change is not reported anywhere.
            if (changed != null)
            {
                changed();
            }
        }
        
        /// <summary>
        /// Log
        /// </summary>
        /// <param name="msg">Message</param>
        private static void Log(string msg)
        {
            // All messages from this control go to the VCA log category.
            CmLog.Log(LoggingCategory.VCA, msg);
        }

        /// <summary>
        /// tr
        /// </summary>
        /// <param name="text">Text</param>
        public static string tr(string text)
        {
            // Texts are looked up in the "VCA detectors" translation context.
            return Translator.Translate("VCA detectors", text);
        }

        /// <summary>
        /// SampleViewControl
        /// </summary>
        /// <remarks>Constructor</remarks>
        /// <param name="parent">Paren</param>
        public SampleViewControl(SampleView parent)
        {
            m_parent = parent;
            this.modified = false;
            this.InitializeComponent();
            // Both list views take their background and font colours from the colour scheme's
            // normal state.
            posImagelistView.BackColor = ColorScheme.GetControlColor(IxdalinStyle.ControlState.Normal, IxdalinStyle.ControlColors.BackgroundColor);
            posImagelistView.ForeColor = ColorScheme.GetControlColor(IxdalinStyle.ControlState.Normal, IxdalinStyle.ControlColors.Font);
            negImagelistView.BackColor = ColorScheme.GetControlColor(IxdalinStyle.ControlState.Normal, IxdalinStyle.ControlColors.BackgroundColor);
            negImagelistView.ForeColor = ColorScheme.GetControlColor(IxdalinStyle.ControlState.Normal, IxdalinStyle.ControlColors.Font);
            negativeSamplesLabel.Text = tr("Negative samples");
            positiveSamplesLabel.Text = tr("Positive samples");
            // The negative label is drawn in red and the positive label in green.
            negativeSamplesLabel.ForeColor = IxdalinColors2.IxdalinRed;
            positiveSamplesLabel.ForeColor = IxdalinColors2.IxdalinLightGreen_OK;

            // A Windows Forms timer ticks on the UI thread, so images are loaded on the UI thread
            // one chunk at a time.
            m_loadTimer.Interval = 100;
            m_loadTimer.Tick += M_loadTimer_Tick;

            // Index 0 is the negative list and index 1 the positive list; AddImages and
            // listView_Cut pick the index by the list view's Name. Each item receives its own copy
            // of imagesize, so the two lists fix their sizes independently.
            samples[0] = new SampleViewControl.SamplesViewItem(negImagelistView, negativeSamplesLabel,imagesize, tr("Negative samples: Loading {0} of {1}"), tr("Negative samples: {0}"));
            samples[1] = new SampleViewControl.SamplesViewItem(posImagelistView, positiveSamplesLabel, imagesize, tr("Positive samples: Loading {0} of {1}"), tr("Positive samples: {0}"));
            // Both queues are still empty at this point, so the first tick finds nothing to do and
            // stops the timer without raising changed.
            m_loadTimer.Start();
        }

        /// <summary>
        /// M_loadTimer_Tick
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void M_loadTimer_Tick(object sender, EventArgs e)
        {
            // Each tick loads at most one chunk per list. A 1024-file drop in chunks of 50 makes
            // 21 chunks, so it takes 21 ticks, about 2.1 seconds.
            bool done = true;
            for(int k = 0; k < 2; k++)
            {
                if (samples[k].loadqueue.Count > 0)
                {
                    samples[k].LoadImages();
                    done = false;
                }
            }
            // changed is raised once both queues are empty, and only if modified is set.
            if (done)
            {
                m_loadTimer.Stop();
                if (modified)
                {
                    SendChangedEvent();
                }
            }
        }

        /// <summary>
        /// AddImages
        /// </summary>
        /// <param name="files">Files</param>
        /// <param name="listview">Listview</param>
        private void AddImages(string[] files, ListView listview)
        {
            // Any list view not named "posImagelistView" counts as the negative list.
            int index = listview.Name == "posImagelistView" ? 1 : 0;
            // null means the list is already full, and nothing is queued.
            files = samples[index].cropToMaxNumberOfFiles(files);
            if (files == null) return;
            // The label counts the new files as pending before any chunk has loaded.
            samples[index].setLabel(files.Length);
            // The timer is started again only when this list had no chunks waiting.
            bool startTimer = samples[index].loadqueue.Count == 0;
            // Example: 120 files give chunks 0-49, 50-99 and 100-119, and SubArray clamps the last
            // chunk to 20 entries.
            for (int k = 0; k < files.Length; k += stepsize)
            {
                string[] step = SArray.SubArray(files, k, stepsize);
                lock (samples[index].loadqueue)
                {
                    samples[index].loadqueue.Enqueue(step);
                }
                if(k == 0 && startTimer)
                {
                    if (InvokeRequired) BeginInvoke(new MethodInvoker(m_loadTimer.Start));
                    else m_loadTimer.Start();
                }
            }
        }

        /// <summary>
        /// generateDataObject
        /// </summary>
        /// <param name="listview">Listview</param>
        /// <returns>Data Object</returns>
        private DataObject generateDataObject(ListView listview)
        {
            // The selected paths are read from each item's Name, as a file-drop list and as one
            // string joined with semicolons.
            string[] files = new string[listview.SelectedItems.Count];

            int j = 0;
            string dstr = "";
            foreach (ListViewItem item in listview.SelectedItems)
            {
                files[j++] = item.Name;
                if (dstr != "") dstr += ";";
                dstr += item.Name;

            }
            DataObject data = new DataObject(DataFormats.FileDrop, files);
            data.SetData(DataFormats.StringFormat, dstr);
            // The source list is remembered so that listView_DragDrop can ignore a drop back onto
            // the same list.
            lastsource = listview;
            return data;
        }
       
        /// <summary>
        /// CopyToDirectory
        /// </summary>
        /// <param name="listview">Listview</param>
        /// <param name="directory">Directory</param>
        private void CopyToDirectory(ListView listview, string directory)
        {
            // A failure to create the folder is ignored; the first copy below then fails and ends
            // the copy.
            try
            {
                Directory.CreateDirectory(directory);
            }
            catch (Exception)
            {
            }

            foreach (ListViewItem item in listview.Items)
            {
                try
                {
                    int n = 0;
                    // directory must end with a separator, because the file name is appended to it
                    // directly.
                    string dest = directory + Path.GetFileName(item.Name);
                    // Name clashes get a counter prefix. Example: if a.tif exists, 0a.tif is
                    // tried, then 1a.tif, and so on.
                    while (File.Exists(dest))
                    {
                        dest = directory + n.ToString() + Path.GetFileName(item.Name);
                        n++;
                    }
                    // A file that cannot be copied ends the copy with an exception.
                    File.Copy(item.Name, dest);
                }
                catch
                {
                    throw;
                }
            }

        }

        /// <summary>
        /// CopyDirectory
        /// </summary>
        /// <param name="from">From</param>
        /// <param name="to">To</param>
        private void CopyDirectory(string from, string to)
        {
            try
            {
                // Only the top-level files are copied. to must end with a separator, and the first
                // failure stops the rest without a report.
                string[] files = Directory.GetFiles(from);
                Directory.CreateDirectory(to);
                foreach (string file in files)
                {
                    File.Copy(file, to + Path.GetFileName(file));
                }
            }
            catch (Exception)
            {
            }
        }
                
        /// <summary>
        /// listView_MouseDown
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void listView_MouseDown(object sender, MouseEventArgs e)
        {
            ListView x = (ListView)sender;
        }
        

        /// <summary>
        /// listView_DragEnter
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void listView_DragEnter(object sender, DragEventArgs e)
        {
            if (!m_editSettings) return;
            // Only file drops are accepted, and only while editing is allowed.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// listView_KeyDown
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void listView_KeyDown(object sender, KeyEventArgs e)
        {
            // All shortcuts are ignored while the LockVCA restriction is set (see LoadValues).
            if (!m_editSettings) return;
            ListView listview = (ListView)sender;
            if (e.Control)
            {
                Keys key = e.KeyCode;
                switch (key)
                {
                    // Ctrl+A selects every item in the focused list.
                    case Keys.A:
                        foreach (ListViewItem item in listview.Items) item.Selected = true;
                        break;
                    // Ctrl+C puts the selected paths on the clipboard; the true argument keeps
                    // them there after the application exits.
                    case Keys.C:
                        lastDropObject = generateDataObject(listview);
                        Clipboard.SetDataObject(lastDropObject, true);
                        lastsource = null;
                        break;
                    // Ctrl+V pastes the clipboard contents into the focused list through
                    // listView_Paste.
                    case Keys.V:
                        IDataObject c = Clipboard.GetDataObject();
                        listView_Paste(listview, c);
                        break;
                    case Keys.X:
                        // The data object is built before listView_Cut removes the items, because
                        // it reads the current selection.
                        lastDropObject = generateDataObject(listview);
                        listView_Cut(listview);
                        Clipboard.SetDataObject(lastDropObject, true);
                        lastsource = null;
                        break;
                }
            }
            else if (e.KeyCode == Keys.Delete)
            {
                // Delete removes the selection without touching the clipboard and forgets the last
                // drag source, so a later drop on this list is accepted again.
                listView_Cut(listview);
                lastDropObject = null;
                lastsource = null;
            }
        }

        /// <summary>
        /// listView_Cut
        /// </summary>
        /// <param name="listview">Listview</param>
        private void listView_Cut(ListView listview)
        {
            if (!m_editSettings) return;
            // The count is read before removal. It is passed negated to setLabel, which then shows
            // the remaining item count.
            int count = listview.SelectedItems.Count;
            if (count > 0)
            {
                foreach (ListViewItem item in listview.SelectedItems)
                {
                    listview.LargeImageList.Images.RemoveByKey(item.ImageKey);
                    listview.Items.Remove(item);
                }
                // Marks the lists as changed so SaveValues writes them, and reports the change at
                // once instead of waiting for the load timer.
                modified = true;
                int i = listview.Name == "posImagelistView" ? 1 : 0;
                samples[i].setLabel(-count);
                SendChangedEvent();
            }
        }

        /// <summary>
        /// listView_DragDrop
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        private void listView_DragDrop(object sender, DragEventArgs e)
        {
            if (!m_editSettings) return;
            ListView listview = (ListView)sender;
            // A drop onto the list the drag started from is ignored, so dragging within one list
            // adds no copies, while dragging to the other list copies the paths there.
            if (listview != null && listview != lastsource)
            {
                listView_Paste(listview, e.Data);
            }
        }

        /// <summary>
        /// GetDirectoryFiles
        /// </summary>
        /// <param name="path">Path</param>
        /// <param name="suffix">Postfix</param>
        private string[] GetDirectoryFiles(string path, string suffix)
        {
            // If path already ends with the suffix it is listed directly, and any error there
            // reaches the caller. Otherwise path plus suffix is tried, so "samples" with "\1"
            // lists "samples\1", and an empty array stands for a missing or unreadable subfolder.
            string[] files = new string[0];
            if (path.EndsWith(suffix))
            {
                files = Directory.GetFiles(path);
            }
            else
            {
                try
                {
                    files = Directory.GetFiles(path + suffix);
                }
                catch (Exception)
                {

                }
            }
            return files;
        }

        /// <summary>
        /// AddDirectory
        /// </summary>
        /// <param name="path">Path</param>
        /// <param name="listview">Listview</param>
        private void AddDirectory(string path, ListView listview)
        {
            // Only the files directly inside a folder are added. A path that is not a folder, or
            // an empty folder, adds nothing, and a missing path throws from GetAttributes.
            FileAttributes attr = File.GetAttributes(path);

            if (attr.HasFlag(FileAttributes.Directory))
            {
                string[] files = Directory.GetFiles(path);
                if (files.Length == 0)
                {
                    // do nothing
                }
                else
                {
                    modified = true;
                    AddImages(files, listview);
                }
            }
        }

        /// <summary>
        /// listView_Paste
        /// </summary>
        /// <param name="listview">Listview</param>
        /// <param name="dataObject">Data object</param>
        private void listView_Paste(ListView listview, IDataObject dataObject)
        {
            if (!m_editSettings) return;
            try
            {
                
                // The string form is only written to the console.
                string drag = dataObject.GetData(DataFormats.StringFormat)?.ToString();
                Console.WriteLine("Drop " + drag);
                // The file-drop list is required. Without it the loop below throws, and the catch
                // writes the error to the console.
                string[] files = (string[])dataObject.GetData(DataFormats.FileDrop);
                bool any = false;
                foreach (string file in files)
                {
                    FileAttributes attr1 = File.GetAttributes(file);
                    // A dropped folder is searched for a "1" subfolder of positive samples and a
                    // "0" subfolder of negative samples. These go to their own lists whichever
                    // list was the drop target, and only a folder with neither subfolder has its
                    // own files added to the target list.
                    if (attr1.HasFlag(FileAttributes.Directory))
                    {
                        string[] positive = GetDirectoryFiles(file, @"\1");
                        if (positive.Length > 0)
                        {
                            modified = true;
                            AddImages(positive, posImagelistView);
                        }
                        string[] negative = GetDirectoryFiles(file, @"\0");
                        if (negative.Length > 0)
                        {
                            modified = true;
                            AddImages(negative, negImagelistView);
                        }
                        if (positive.Length == 0 && negative.Length == 0)
                        {
                            AddDirectory(file, listview);
                        }
                    }
                    else
                    {
                        // A single plain file causes the whole drop list, folders included, to be
                        // passed to AddImages; folders then fail the attribute check in LoadImages
                        // and count as errors.
                        any = true;
                    }
                }
                if (any)
                {
                    modified = true;
                    AddImages(files, listview);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot drop " + e.Message);
            }
        }

        /// <summary>
        /// listView_MouseMove
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void listView_MouseMove(object sender, MouseEventArgs e)
        {
            if (!m_editSettings) return;
            ListView listview = (ListView)sender;
            // Any mouse move with the left button held starts a copy drag of the current
            // selection, and DoDragDrop blocks until the drag ends.
            if (e.Button == MouseButtons.Left)
            {
                lastDropObject = generateDataObject(listview);
                listview.DoDragDrop(lastDropObject, DragDropEffects.Copy);
                lastsource = null;
            }
        }

        /// <summary>
        /// listView_Reset
        /// </summary>
        /// <param name="listview">Listview</param>
        private void listView_Reset(ListView listview, ImageList imagelist)
        {
            // Clear removes the list's items and columns; the image list is emptied separately.
            listview.Clear();
            imagelist.Images.Clear();
        }

        /// <summary>
        /// Reload
        /// </summary>
        /// <param name="path">Path</param>
        public void StartReload(string path)
        {
            // Reload runs on a thread-pool task so that listing the folders does not block the
            // caller.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                Reload(path);
            });
        }

        /// <summary>
        /// Reload
        /// </summary>
        /// <param name="path">Path</param>
        public void Reload(string path)
        {
            // A missing folder leaves the lists unchanged. modified is cleared, so loaded samples
            // alone are not saved again and raise no changed event.
            if (Directory.Exists(path))
            {
                this.modified = false;
                try
                {
                    // Positive samples come from the "1" subfolder and negative samples from "0";
                    // a missing subfolder is skipped.
                    string[] posfiles = Directory.GetFiles(path + @"\1");
                    AddImages(posfiles, posImagelistView);
                }
                catch (Exception)
                {

                }
                try
                {
                    string[] negfiles = Directory.GetFiles(path + @"\0");
                    AddImages(negfiles, negImagelistView);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// LoadValues
        /// </summary>
        public void LoadValues()
        {
            // Editing is allowed unless the LockVCA restriction flag is set, and every drag, drop,
            // paste and key handler checks this.
            m_editSettings = (Settings.Settings.Restrictions & Settings.Settings.RestrictionFlags.LockVCA) == 0;
            // Nothing is read here; the parent is told at once that its value has arrived.
            m_parent.SendEventValueReceived();
        }
        
        /// <summary>
        /// SaveValues
        /// </summary>
        public void SaveValues()
        {
            // Both folders sit under the camera trainer path: tmp is the working folder and
            // tmp_copy the staging folder.
            string workingpath = Config.CameraTrainerPath + @"\tmp";
            string samplepath = Config.CameraTrainerPath + @"\tmp_copy";
            // Nothing is written unless a drop, paste, cut or delete has changed the lists since
            // the last reload.
            if (modified)
            {
                try
                {
                    if (Directory.Exists(samplepath)) Directory.Delete(samplepath, true);
                    Directory.CreateDirectory(samplepath);
                    // The "1" and "0" subfolders match what Reload and listView_Paste read back,
                    // and each item is copied from the path stored in its Name.
                    CopyToDirectory(posImagelistView, samplepath + @"\1\");
                    CopyToDirectory(negImagelistView, samplepath + @"\0\");
                    // The old working folder is deleted only after both copies have run, and the
                    // staging folder is then renamed into its place. Any exception stops this
                    // sequence and is logged.
                    if (Directory.Exists(workingpath))
                    {
                        Directory.Delete(workingpath, true);
                    }
                    Directory.Move(samplepath, workingpath);
                }
                catch (Exception e)
                {
                    Log("Error while save image: " + e.Message);
                }
            }
        }

        /// <summary>
        /// RWError
        /// </summary>
        public void RWError(string id, ValueOptions vo)
        {

        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            // The timer is stopped when it is running or m_loadqueue holds tasks; each item's Reset
            // below clears the per-list queues.
            lock (m_loadqueue)
            {
                if (m_loadqueue.Count > 0 || m_loadTimer.Enabled)
                {
                    m_loadTimer.Stop();
                }
                m_loadqueue.Clear();
            }
            foreach (SamplesViewItem e in samples)
            {
                e.Reset();
            }
            // The list views must be cleared on the UI thread. Off it, the clearing is posted with
            // BeginInvoke and may run after this method returns.
            if (InvokeRequired)
            {
                var i = new EventHandler((a, b) =>
                {
                    listView_Reset(posImagelistView, posSampleList);
                    listView_Reset(negImagelistView, negSampleList);
                });
                BeginInvoke(i);
            }
            else
            {
                listView_Reset(posImagelistView, posSampleList);
                listView_Reset(negImagelistView, negSampleList);
            }
        }


        /// <summary>
        /// ValueWritten
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="vo">Options</param>
        public void ValueWritten(string id, ValueOptions vo)
        {

        }

        /// <summary>
        /// SetValue
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="val">Value</param>
        /// <param name="vo">Options</param>
        public void SetValue(string id, object val, ValueOptions vo)
        {
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">Disposing</param>
        protected override void Dispose(bool disposing)
        {
            // Reset runs before disposal so that pending chunks are dropped and both lists are
            // emptied.
            Reset();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ImageList posSampleList;
        private System.Windows.Forms.ListView posImagelistView;
        private System.Windows.Forms.Label positiveSamplesLabel;
        private System.Windows.Forms.Label negativeSamplesLabel;
        private System.Windows.Forms.ListView negImagelistView;
        private System.Windows.Forms.ImageList negSampleList;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.posSampleList = new System.Windows.Forms.ImageList(this.components);
            this.posImagelistView = new System.Windows.Forms.ListView();
            this.positiveSamplesLabel = new System.Windows.Forms.Label();
            this.negativeSamplesLabel = new System.Windows.Forms.Label();
            this.negImagelistView = new System.Windows.Forms.ListView();
            this.negSampleList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // posSampleList
            // 
            this.posSampleList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.posSampleList.ImageSize = new System.Drawing.Size(16, 16);
            this.posSampleList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // posImagelistView
            // 
            this.posImagelistView.AllowDrop = true;
            this.posImagelistView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.posImagelistView.LargeImageList = this.posSampleList;
            this.posImagelistView.Location = new System.Drawing.Point(15, 30);
            this.posImagelistView.Name = "posImagelistView";
            this.posImagelistView.Size = new System.Drawing.Size(970, 150);
            this.posImagelistView.TabIndex = 0;
            this.posImagelistView.UseCompatibleStateImageBehavior = false;
            this.posImagelistView.DragDrop += new System.Windows.Forms.DragEventHandler(this.listView_DragDrop);
            this.posImagelistView.DragEnter += new System.Windows.Forms.DragEventHandler(this.listView_DragEnter);
            this.posImagelistView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView_KeyDown);
            this.posImagelistView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listView_MouseDown);
            this.posImagelistView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listView_MouseMove);
            // 
            // label1
            // 
            this.positiveSamplesLabel.AutoSize = true;
            this.positiveSamplesLabel.Location = new System.Drawing.Point(15, 10);
            this.positiveSamplesLabel.Name = "label1";
            this.positiveSamplesLabel.Size = new System.Drawing.Size(85, 13);
            this.positiveSamplesLabel.TabIndex = 1;
            this.positiveSamplesLabel.Text = "Positive samples";
            // 
            // label2
            // 
            this.negativeSamplesLabel.AutoSize = true;
            this.negativeSamplesLabel.Location = new System.Drawing.Point(15, 190);
            this.negativeSamplesLabel.Name = "label2";
            this.negativeSamplesLabel.Size = new System.Drawing.Size(91, 13);
            this.negativeSamplesLabel.TabIndex = 2;
            this.negativeSamplesLabel.Text = "Negative samples";
            // 
            // negImagelistView
            // 
            this.negImagelistView.AllowDrop = true;
            this.negImagelistView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.negImagelistView.LargeImageList = this.negSampleList;
            this.negImagelistView.Location = new System.Drawing.Point(15, 210);
            this.negImagelistView.Name = "negImagelistView";
            this.negImagelistView.Size = new System.Drawing.Size(970, 150);
            this.negImagelistView.TabIndex = 3;
            this.negImagelistView.UseCompatibleStateImageBehavior = false;
            this.negImagelistView.DragDrop += new System.Windows.Forms.DragEventHandler(this.listView_DragDrop);
            this.negImagelistView.DragEnter += new System.Windows.Forms.DragEventHandler(this.listView_DragEnter);
            this.negImagelistView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView_KeyDown);
            this.negImagelistView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listView_MouseDown);
            this.negImagelistView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listView_MouseMove);
            // 
            // negSampleList
            // 
            this.negSampleList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.negSampleList.ImageSize = new System.Drawing.Size(16, 16);
            this.negSampleList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // SampleViewControl
            // 
            this.Controls.Add(this.posImagelistView);
            this.Controls.Add(this.positiveSamplesLabel);
            this.Controls.Add(this.negImagelistView);
            this.Controls.Add(this.negativeSamplesLabel);
            this.Name = "SampleViewControl";
            this.Size = new System.Drawing.Size(1000, 374);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }

    /// <summary>
    /// Sample view Dynamic Layout Control
    /// </summary>
    public class SampleView : DynControl<SampleViewControl>
    {
        /// <summary>
        /// m_classInfo
        /// </summary>
        private static ClassInfo m_classInfo;

        /// <summary>
        /// SampleView
        /// </summary>
        /// <remarks>Constructor</remarks>
        public SampleView()
        {
            // The wrapper subscribes to changed, so every change to the lists is reported through
            // SendEventValueChanged.
            var c = new SampleViewControl(this);
            m_control = c;
            c.changed += View_changed;
        }

        /// <summary>
        /// View_changed
        /// </summary>
        private void View_changed()
        {
            SendEventValueChanged();
        }

        /// <summary>
        /// Get
        /// </summary>
        public override ClassInfo ClassInfo { get => GetClassInfo(); }
                
        /// <summary>
        /// CreateDynControl
        /// </summary>
        /// <param name="a">Attributes</param>
        /// <returns>Dynamic Layout</returns>
        public static IDynControl CreateDynControl(Attributes a)
        {
            // The attributes are ignored; each call creates a new wrapper together with its
            // control.
            return new SampleView();
        }

        /// <summary>
        /// GetClassInfo
        /// </summary>
        /// <returns>Class Info</returns>
        public static ClassInfo GetClassInfo()
        {
            // Built on the first request and cached in the static field, so all instances share
            // one ClassInfo registered under "sampleview".
            if (m_classInfo == null)
            {
                var ci = new ClassInfo();
                ci.SetName("sampleview");
                ci.createControl = CreateDynControl;
                m_classInfo = ci;
            }
            return m_classInfo;
        }

        /// <summary>
        /// ValueWritten
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="vo">Options</param>
        public override void ValueWritten(string id, ValueOptions vo)
        {
            DControl.ValueWritten(id, vo);
        }

        /// <summary>
        /// LoadValues
        /// </summary>
        public override void LoadValues()
        {
            // Only refreshes the editing permission and reports the value as received; images
            // arrive through Set with the "images" key.
            DControl.LoadValues();
        }

        /// <summary>
        /// SetAttribute
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="val">Value</param>
        public override void SetAttribute(string key, string val)
        {
            // The base handling runs first. Then width and height size the inner control through
            // DynLayoutTools, and a true readonly sets AlwaysDisabled, while false leaves it
            // unchanged.
            base.SetAttribute(key, val);
            switch (key)
            {
                case "width":
                    DControl.Width = DynLayoutTools.ToInt(val);
                    break;
                case "height":
                    DControl.Height = DynLayoutTools.ToInt(val);
                    break;
                case "readonly":
                    if (DynLayoutTools.ToBool(val))
                        AlwaysDisabled = true;
                    break;
            }
        }

        /// <summary>
        /// AddValue
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="val">Value</param>
        /// <param name="vo">Options</param>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            DControl.SetValue(id, val, vo);
        }

        /// <summary>
        /// Freeze
        /// </summary>
        /// <param name="on">On</param>
        public override void Freeze(bool on)
        {
            base.Freeze(on);
        }

        /// <summary>
        /// Set
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="val">Value</param>
        public override void Set(string key, object val)
        {            
            // Only the "images" key is handled. Its value is a folder path: the lists are cleared
            // and reloaded from it on the calling thread, which also clears modified.
            if (key == "images")
            {
                Reset();
                DControl.Reload(val.ToString());
            }
        }

        /// <summary>
        /// Reset
        /// </summary>
        public override void Reset()
        {
            // The inner control is cleared before the base reset runs.
            DControl.Reset();
            base.Reset();
        }

        /// <summary>
        /// Save values
        /// </summary>
        public override void SaveValues()
        {
            // Nothing is written unless the lists were changed; see SampleViewControl.SaveValues.
            DControl.SaveValues();
        }

        /// <summary>
        /// RWError
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="vo">Options</param>
        public override void RWError(string id, ValueOptions vo)
        {
            DControl.RWError(id, vo);
        }
    }

    /// <summary>
    /// Extension for Array
    /// </summary>
    public static class SArray
    {
        /// <summary>
        /// SubArray
        /// </summary>
        /// <typeparam name="T">T</typeparam>
        /// <param name="data">Data</param>
        /// <param name="index">Index</param>
        /// <param name="length">Length</param>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            // The length is clamped to what remains after index, so a request that runs past the
            // end returns a shorter array. Example: 120 items, index 100 and length 50 give 20
            // items. index must lie between 0 and data.Length.
            if (index + length > data.Length)
            {
                length = data.Length - index;
            }
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
