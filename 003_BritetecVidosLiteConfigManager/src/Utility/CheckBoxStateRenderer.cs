/*
 * Produces PNG snapshots of the custom CheckBox control in chosen visual states. Each snapshot
 * hosts one control in an off-screen form, applies the state (hover through a private field found
 * by reflection), captures the painted pixels and, except in the grid, crops them to the box area.
 * RenderAllStates walks a fixed state table into one subdirectory per colour scheme, calling
 * RenderState once as a checkbox and, for non-indeterminate states, once more as a radio button.
 * RenderStateManual captures by invoking OnPaint through reflection rather than DrawToBitmap, and
 * RenderComparisonGrid lays six uncropped states into one image. Every render method first assigns
 * the static ColorScheme.ActiveScheme and none of them restores it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using CheckBox = Britetec.VidosLite.ConfigManager.Design.GalvoBex.CheckBox;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class CheckBoxStateRenderer
    {
        /// <summary>
        /// _width and _height give the size of the hosted control and of each grid cell; host forms
        /// are 50 pixels larger in each direction.
        /// </summary>
        private readonly int _width;
        private readonly int _height;
        /// <summary>
        /// Fills the host form and, in the manual and grid methods, the bitmap behind the control.
        /// </summary>
        private readonly Color _backgroundColor;

        /// <summary>
        /// Defaults to a 300 by 50 control on white.
        /// </summary>
        public CheckBoxStateRenderer()
            : this(300, 50, Color.White)
        {
        }

        public CheckBoxStateRenderer(int width, int height, Color backgroundColor)
        {
            _width = width;
            _height = height;
            _backgroundColor = backgroundColor;
        }

        /// <summary>
        /// Writes outputDirectory/&lt;scheme&gt;/CheckBox_&lt;state&gt;.png and
        /// RadioButton_&lt;state&gt;.png files. The 17 states give 17 checkbox images plus 14 radio
        /// images, as the three indeterminate states are skipped, so 31 files for the single
        /// ReactPrime scheme.
        /// </summary>
        public void RenderAllStates(string outputDirectory)
        {
            if (!Directory.Exists(outputDirectory))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(outputDirectory);
            }

            // Define all states to render
            var states = new[]
            {
                // enabled, checkState, readOnly, hover, focused, status
                ("Unchecked_Normal", true, CheckState.Unchecked, false, false, false, ControlStatus.Default),
                ("Checked_Normal", true, CheckState.Checked, false, false, false, ControlStatus.Default),
                ("Indeterminate_Normal", true, CheckState.Indeterminate, false, false, false, ControlStatus.Default),
                ("Unchecked_Hover", true, CheckState.Unchecked, false, true, false, ControlStatus.Default),
                ("Checked_Hover", true, CheckState.Checked, false, true, false, ControlStatus.Default),
                ("Indeterminate_Hover", true, CheckState.Indeterminate, false, true, false, ControlStatus.Default),
                ("Unchecked_Disabled", false, CheckState.Unchecked, false, false, false, ControlStatus.Default),
                ("Checked_Disabled", false, CheckState.Checked, false, false, false, ControlStatus.Default),
                ("Indeterminate_Disabled", false, CheckState.Indeterminate, false, false, false, ControlStatus.Default),
                ("Unchecked_Error", true, CheckState.Unchecked, false, false, false, ControlStatus.Error),
                ("Checked_Error", true, CheckState.Checked, false, false, false, ControlStatus.Error),
                ("Unchecked_Warning", true, CheckState.Unchecked, false, false, false, ControlStatus.Warning),
                ("Checked_Warning", true, CheckState.Checked, false, false, false, ControlStatus.Warning),
                ("Unchecked_Focused", true, CheckState.Unchecked, false, false, true, ControlStatus.Default),
                ("Checked_Focused", true, CheckState.Checked, false, false, true, ControlStatus.Default),
                ("ReadOnly_Checked", true, CheckState.Checked, true, false, false, ControlStatus.Default),
                ("ReadOnly_Unchecked", true, CheckState.Unchecked, true, false, false, ControlStatus.Default)
            };

            // Render for each color scheme
            var schemes = new[]
            {
                ColorSchemeEn.ReactPrime,
            };

            foreach (var scheme in schemes)
            {
                // The subdirectory is named after the enum value, so ReactPrime images land in
                // outputDirectory/ReactPrime.
                string schemeDir = Path.Combine(outputDirectory, scheme.ToString());
                if (!Directory.Exists(schemeDir))
                {
                    Directory.CreateDirectory(schemeDir);
                }

                foreach (var state in states)
                {
                    // Item1 becomes part of the file name and Item2 to Item7 feed RenderState's
                    // parameters in the same order as the table's header comment.
                    RenderState(schemeDir, "CheckBox_" + state.Item1, scheme, state.Item2, state.Item3, state.Item4, state.Item5, state.Item6, state.Item7, isRadio: false, labelText: "Sample CheckBox");

                    // Render corresponding RadioButton (unless it's the Indeterminate state, which RadioButtons don't have)
                    if (state.Item3 != CheckState.Indeterminate)
                    {
                        // The radio image reuses the same label text and state values; only the
                        // prefix and the radio flag differ.
                        RenderState(schemeDir, "RadioButton_" + state.Item1, scheme, state.Item2, state.Item3, state.Item4, state.Item5, state.Item6, state.Item7, isRadio: true, labelText: "Sample CheckBox");
                    }
                }
            }
        }

        /// <summary>
        /// Builds an off-screen form holding one control in the requested state, captures it with
        /// DrawToBitmap, crops the capture to the check box plus any focus padding, and saves it as
        /// outputDir/filename.png.
        /// </summary>
        public void RenderState(
            string outputDir,
            string filename,
            ColorSchemeEn colorScheme,
            bool enabled,
            CheckState checkState,
            bool readOnly,
            bool hover,
            bool focused,
            ControlStatus status,
            bool isRadio = false,
            string labelText = "Sample CheckBox")
        {
            // Set active color scheme
            ColorScheme.ActiveScheme = colorScheme;

            // Calculate image size based on box size and focus ring
            var boxRect = CheckBox.CheckRectangle;
            // Padding is added only for a focused ReactPrime render, on every side so the focus
            // ring is kept: if FocusRingWidth were 2, focusPad would be 4 and the image 8 pixels
            // wider and taller than the box.
            int focusPad = focused && colorScheme == ColorSchemeEn.ReactPrime ? ColorScheme.FocusRingWidth * 2 : 0;
            int imageWidth = boxRect.Width + (focusPad * 2);
            int imageHeight = boxRect.Height + (focusPad * 2);

            // Create form for rendering - must be visible for Refresh() to work
            using (var form = new Form())
            {
                // The form is 50 pixels larger than the control in each direction.
                form.Size = new Size(_width + 50, _height + 50);
                form.BackColor = _backgroundColor;
                form.StartPosition = FormStartPosition.Manual;
                // Manual start position makes the form honour Location, so the shown window sits
                // far outside the visible desktop.
                form.Location = new Point(-10000, -10000); // Off-screen
                form.ShowInTaskbar = false;

                // Create CheckBox with settings - use original size so text renders at full width
                var checkBox = new CheckBox
                {
                    Text = labelText,
                    Enabled = enabled,
                    CheckState = checkState,
                    ReadOnly = readOnly,
                    IsRadioButton = isRadio,
                    Size = new Size(_width, _height),
                    Location = new Point(0, 0),
                    UseDefaultSize = false
                };

                // Set visual status for status-based rendering
                if (status != ControlStatus.Default)
                {
                    // Error and Warning get fixed sample messages; any other non-default status
                    // passes its enum name as the message.
                    string statusMessage = status == ControlStatus.Error ? "This field has an error" : (status == ControlStatus.Warning ? "This field has a warning" : status.ToString());
                    checkBox.SetDisplayStatus(status, statusMessage);
                }

                form.Controls.Add(checkBox);
                // Showing the form and refreshing it paints the control once before any state is
                // forced onto it.
                form.Show();
                form.Refresh();

                // Refresh the CheckBox to trigger proper rendering with form visible
                var checkBoxHandle = checkBox.Handle;
                // Reading Handle above forces the window handle to be created; PerformLayout and
                // DoEvents then settle pending layout and paint messages.
                checkBox.PerformLayout();
                Application.DoEvents();

                // Set hover state if needed (simulate mouse hover)
                if (hover)
                {
                    // GetField looks only for a non-public instance field named m_hover; if none
                    // is found it returns null, the null-conditional call does nothing, and the
                    // hover image looks like the normal one.
                    var hoverField = typeof(CheckBox).GetField("m_hover", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    hoverField?.SetValue(checkBox, true);
                }

                // Set focus if needed
                if (focused)
                {
                    // DoEvents lets the focus messages run before the final repaint, so the
                    // focused look appears in the capture.
                    checkBox.Focus();
                    Application.DoEvents();
                }

                // Force redraw with latest state
                checkBox.Refresh();
                // Draining the message queue once more leaves no paint pending when the pixels are
                // copied.
                Application.DoEvents();

                // Render checkbox at its location in the form
                using (var fullImage = new Bitmap(checkBox.Width, checkBox.Height, PixelFormat.Format32bppArgb))
                {
                    // DrawToBitmap captures the whole control, label included, into an ARGB bitmap
                    // so transparency survives.
                    checkBox.DrawToBitmap(fullImage, new Rectangle(0, 0, checkBox.Width, checkBox.Height));

                    // Crop the checkbox box + focus padding so the label doesn't stretch the PNG
                    var cropRect = new Rectangle(boxRect.X - focusPad, boxRect.Y - focusPad, imageWidth, imageHeight);
                    // The rectangle starts focusPad pixels left of and above the box rectangle and
                    // spans box size plus twice the padding, so the ring is kept on all four
                    // sides.
                    using (var image = CropBitmap(fullImage, cropRect))
                    {
                        string filePath = Path.Combine(outputDir, filename + ".png");
                        // PNG keeps the alpha channel of the cropped bitmap.
                        image.Save(filePath, ImageFormat.Png);
                    }
                }

                // Leaving the using block disposes the form along with the CheckBox it contains.
                form.Close();
            }
        }

        /// <summary>
        /// Copies cropRect out of source onto a new ARGB bitmap of exactly the crop size, placed at
        /// its origin; the caller owns and disposes the result.
        /// </summary>
        private Bitmap CropBitmap(Bitmap source, Rectangle cropRect)
        {
            var dest = new Bitmap(cropRect.Width, cropRect.Height, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(dest))
            {
                graphics.DrawImage(source,
                    new Rectangle(0, 0, cropRect.Width, cropRect.Height),
                    cropRect,
                    GraphicsUnit.Pixel);
            }

            return dest;
        }

        /// <summary>
        /// Renders a CheckBox using direct OnPaint invocation (alternative approach).
        /// </summary>
        public void RenderStateManual(
            string outputDir,
            string filename,
            ColorSchemeEn colorScheme,
            bool enabled,
            CheckState checkState,
            bool readOnly,
            bool hover,
            bool focused,
            ControlStatus status,
            bool isRadio = false,
            string labelText = "Sample CheckBox")
        {
            // Set active color scheme
            ColorScheme.ActiveScheme = colorScheme;

            // Calculate image size based on box size and focus ring
            var boxRect = CheckBox.CheckRectangle;
            // Padding and crop size are worked out exactly as in RenderState.
            int focusPad = focused && colorScheme == ColorSchemeEn.ReactPrime ? ColorScheme.FocusRingWidth * 2 : 0;
            int imageWidth = boxRect.Width + (focusPad * 2);
            int imageHeight = boxRect.Height + (focusPad * 2);

            // Create form for rendering - must be visible for OnPaint to work
            using (var form = new Form())
            {
                form.Size = new Size(_width + 50, _height + 50);
                form.BackColor = _backgroundColor;
                form.StartPosition = FormStartPosition.Manual;
                form.Location = new Point(-10000, -10000); // Off-screen
                form.ShowInTaskbar = false;

                // Create CheckBox with settings - use original size so text renders at full width
                var checkBox = new CheckBox
                {
                    Text = labelText,
                    Enabled = enabled,
                    CheckState = checkState,
                    ReadOnly = readOnly,
                    IsRadioButton = isRadio,
                    Size = new Size(_width, _height),
                    Location = new Point(0, 0),
                    UseDefaultSize = false
                };

                // Set visual status for status-based rendering
                if (status != ControlStatus.Default)
                {
                    string statusMessage = status == ControlStatus.Error ? "This field has an error" : (status == ControlStatus.Warning ? "This field has a warning" : status.ToString());
                    checkBox.SetDisplayStatus(status, statusMessage);
                }

                form.Controls.Add(checkBox);
                // Unlike RenderState there is no form Refresh or PerformLayout here; the pixels
                // come from the direct OnPaint call below.
                form.Show();

                // Access handle to force creation
                var checkBoxHandle = checkBox.Handle;
                Application.DoEvents();

                // Set hover state if needed
                if (hover)
                {
                    var hoverField = typeof(CheckBox).GetField("m_hover", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    // As in RenderState, a missing m_hover field leaves the hover flag unset with
                    // no error.
                    hoverField?.SetValue(checkBox, true);
                }

                // Set focus if needed
                if (focused)
                {
                    checkBox.Focus();
                    Application.DoEvents();
                }

                // Create target PNG image using the original checkbox size so text renders at full width
                using (var image = new Bitmap(_width, _height, PixelFormat.Format32bppArgb))
                {
                    // Create Graphics and call OnPaint directly
                    using (var graphics = Graphics.FromImage(image))
                    {
                        // Clear with background color
                        graphics.Clear(_backgroundColor);

                        // Call protected OnPaint method using reflection
                        var onPaintMethod = typeof(CheckBox).GetMethod("OnPaint", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        // If no OnPaint method is found, nothing is painted and the saved crop
                        // shows only the background colour.
                        if (onPaintMethod != null)
                        {
                            // The clip rectangle covers the whole control area so every part is
                            // painted.
                            using (var paintArgs = new PaintEventArgs(graphics, new Rectangle(0, 0, _width, _height)))
                            {
                                // Any exception thrown inside OnPaint reaches the caller wrapped
                                // in a TargetInvocationException.
                                onPaintMethod.Invoke(checkBox, new object[] { paintArgs });
                            }
                        }

                        // Crop the image to the checkbox box + focus padding so the label does not stretch output
                        var cropRect = new Rectangle(boxRect.X - focusPad, boxRect.Y - focusPad, imageWidth, imageHeight);
                        using (var croppedImage = CropBitmap(image, cropRect))
                        {
                            string filePath = Path.Combine(outputDir, filename + ".png");
                            croppedImage.Save(filePath, ImageFormat.Png);
                        }
                    }
                }

                // Closing and leaving the using block dispose the form and its control.
                form.Close();
            }
        }

        /// <summary>
        /// Renders a comparison grid showing multiple states side by side.
        /// </summary>
        public void RenderComparisonGrid(string outputPath, ColorSchemeEn colorScheme)
        {
            // Renders six preset states as full, uncropped controls labelled with their state
            // names and tiles them into one PNG at outputPath.
            ColorScheme.ActiveScheme = colorScheme;

            var states = new[]
            {
                ("Normal", true, CheckState.Unchecked, false, false, false, ControlStatus.Default),
                ("Checked", true, CheckState.Checked, false, false, false, ControlStatus.Default),
                ("Hover", true, CheckState.Unchecked, false, true, false, ControlStatus.Default),
                ("Disabled", false, CheckState.Unchecked, false, false, false, ControlStatus.Default),
                ("Error", true, CheckState.Unchecked, false, false, false, ControlStatus.Error),
                ("Focused", true, CheckState.Unchecked, false, false, true, ControlStatus.Default)
            };

            // Arrange in grid: 3 columns x 2 rows
            int cols = 3;
            // Six states over three columns gives Math.Ceiling(2.0) = 2 rows.
            int rows = (int)Math.Ceiling((double)states.Length / cols);
            int cellWidth = _width;
            int cellHeight = _height;
            // With the default 300x50 cells the grid is 900 by 100 pixels.
            int totalWidth = cellWidth * cols;
            int totalHeight = cellHeight * rows;

            using (var gridImage = new Bitmap(totalWidth, totalHeight, PixelFormat.Format32bppArgb))
            {
                using (var graphics = Graphics.FromImage(gridImage))
                {
                    graphics.Clear(_backgroundColor);

                    for (int i = 0; i < states.Length; i++)
                    {
                        // Cells fill left to right, then top to bottom: index 4 ("Error") lands in
                        // column 1, row 1, drawn at (_width, _height).
                        int col = i % cols;
                        int row = i / cols;

                        var state = states[i];
                        string label = state.Item1;
                        bool enabled = state.Item2;
                        CheckState checkState = state.Item3;
                        bool readOnly = state.Item4;
                        bool hover = state.Item5;
                        bool focused = state.Item6;
                        ControlStatus status = state.Item7;

                        // Create form for rendering
                        using (var form = new Form())
                        {
                            // Each cell gets its own form, which is disposed before the next cell
                            // is rendered.
                            form.Size = new Size(cellWidth + 50, cellHeight + 50);
                            form.BackColor = _backgroundColor;
                            form.StartPosition = FormStartPosition.Manual;
                            form.Location = new Point(-10000, -10000);
                            form.ShowInTaskbar = false;

                            // These controls are never radio buttons and keep the default
                            // location, and each shows its state name as the label.
                            var checkBox = new CheckBox
                            {
                                Text = label,
                                Enabled = enabled,
                                CheckState = checkState,
                                ReadOnly = readOnly,
                                Size = new Size(cellWidth, cellHeight),
                                UseDefaultSize = false
                            };

                            if (status != ControlStatus.Default)
                            {
                                // Every non-default status here gets the same generic message.
                                checkBox.SetDisplayStatus(status, "Status message");
                            }

                            form.Controls.Add(checkBox);
                            form.Show();

                            // Reading Handle forces the control's window to be created before the
                            // message queue is drained.
                            var handle = checkBox.Handle;
                            Application.DoEvents();

                            if (hover)
                            {
                                var hoverField = typeof(CheckBox).GetField("m_hover", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                                // Hover is forced through the same private field lookup as the
                                // single-state renders, with no effect if the field is absent.
                                hoverField?.SetValue(checkBox, true);
                            }

                            if (focused)
                            {
                                checkBox.Focus();
                                Application.DoEvents();
                            }

                            checkBox.Refresh();

                            // Render to bitmap
                            using (var rendered = new Bitmap(cellWidth, cellHeight))
                            {
                                // The full cell is captured, label included, with no cropping.
                                checkBox.DrawToBitmap(rendered, new Rectangle(0, 0, cellWidth, cellHeight));
                                // The cell is drawn at its column and row offset in the shared
                                // grid bitmap.
                                graphics.DrawImage(rendered, col * cellWidth, row * cellHeight);
                            }

                            form.Close();
                        }
                    }

                    // The grid is saved only after every cell has been drawn.
                    gridImage.Save(outputPath, ImageFormat.Png);
                }
            }
        }
    }
}
