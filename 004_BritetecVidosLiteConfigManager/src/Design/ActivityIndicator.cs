/*
 * Draws a busy spinner as two round-capped arcs that rotate at different speeds, with a colour
 * that blends through a fixed palette over time. While Active, a timer invalidates the panel about
 * 30 times a second, and a stopwatch supplies the animation time, so each frame depends on elapsed
 * time and not on how many ticks have occurred. The static Draw lets other code paint the same
 * spinner with its own time value, and FrameChanged tells that code when a new frame is due.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;

namespace Britetec.VidosLite.ConfigManager.Design;

/// <summary>
/// Provides an animated indicator that something is being executed, can be paused and restarted
/// </summary>
public class ActivityIndicator : Panel
{
    #region Static Fields
    /// <summary>
    /// One full colour loop takes 6000 ms, and 6000 / 1200 gives five blends across the six
    /// colours.
    /// </summary>
    private const int ColorCycleMilliseconds = 4 * 1000 + 2 * 1000;
    private const int ColorTransitionMilliseconds = 1 * 1000 + 200;

    /// <summary>
    /// The first and last entries are equal, so the fifth blend ends on the starting colour and the
    /// loop wraps without a jump.
    /// </summary>
    private static readonly Color[] ActivityColors =
    {
        Color.FromArgb(226, 0, 21),
        Color.FromArgb(255, 170, 0),
        Color.FromArgb(34, 195, 168),
        Color.FromArgb(28, 25, 203),
        Color.FromArgb(125, 79, 149),
        Color.FromArgb(226, 0, 21)
    };
    #endregion

    #region Fields
    private readonly Stopwatch m_animationStopwatch = new Stopwatch();
    private readonly Timer m_animationTimer;
    private bool m_active;
    #endregion

    #region Events
    public event EventHandler FrameChanged;
    #endregion

    #region Properties
    public bool Active
    {
        get => m_active;
        // Setting the current value again still reapplies the z-order and repaints. A real change
        // to true restarts the stopwatch, so every activation begins at time zero; a change to
        // false freezes the elapsed time.
        set
        {
            if (m_active == value)
            {
                if (value)
                {
                    BringToFront();
                }
                else
                {
                    SendToBack();
                }
                Invalidate();
                return;
            }

            m_active = value;
            if (value)
            {
                m_animationStopwatch.Restart();
                m_animationTimer.Start();
                BringToFront();
            }
            else
            {
                m_animationTimer.Stop();
                m_animationStopwatch.Stop();
                SendToBack();
            }
            Invalidate();
        }
    }
    #endregion

    #region Constructors
    public ActivityIndicator(Color backgroundColor)
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        BackColor = backgroundColor;

        // An interval of 33 ms gives about 30 frames a second.
        m_animationTimer = new Timer { Interval = 1000 / 30 };
        m_animationTimer.Tick += (sender, args) =>
        {
            Invalidate();
            FrameChanged?.Invoke(this, EventArgs.Empty);
        };
    }
    #endregion

    #region OnPaint
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        // The spinner is a square sized by WinUtil.REM(3.5) and centred in the client area.
        float size = WinUtil.REM(3.5);
        RectangleF bounds = new RectangleF(
            (ClientSize.Width - size) / 2,
            (ClientSize.Height - size) / 2,
            size, size);

        Draw(e.Graphics, bounds);
    }

    public void Draw(Graphics graphics, RectangleF bounds)
    {
        Draw(graphics, bounds, m_animationStopwatch.Elapsed.TotalMilliseconds);
    }

    /// <summary>
    /// The geometry is laid out for a 64-unit square and scaled. At 64 px the arc radius is 25 and
    /// the pen 7 wide; at 32 px they are 12.5 and 3.5. Each arc spans 200 degrees, one turning
    /// every 1500 ms and the other every 2900 ms, so they drift apart and overlap. At 750 ms the
    /// first arc starts at 170 degrees.
    /// </summary>
    public static void Draw(Graphics graphics, RectangleF bounds, double elapsedMilliseconds)
    {
        float scale = Math.Min(bounds.Width, bounds.Height) / 64f;
        float radius = 25 * scale;
        RectangleF arcBounds = new RectangleF(
            bounds.Left + (bounds.Width - radius * 2) / 2,
            bounds.Top + (bounds.Height - radius * 2) / 2,
            radius * 2, radius * 2);

        // The caller's smoothing mode is restored in finally, so the Graphics is left as it was
        // passed in.
        SmoothingMode previousSmoothingMode = graphics.SmoothingMode;
        try
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(GetActivityColor(elapsedMilliseconds), 7 * scale))
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                graphics.DrawArc(pen, arcBounds, (float)(elapsedMilliseconds % 1500 / 1500 * 360) - 10, 200);
                graphics.DrawArc(pen, arcBounds, (float)(elapsedMilliseconds % 2900 / 2900 * 360) - 10, 200);
            }
        }
        finally
        {
            graphics.SmoothingMode = previousSmoothingMode;
        }
    }
    #endregion

    #region Auxilliary Methods 
    /// <summary>
    /// Example: at 7500 ms the position in the cycle is 1500, giving 1.25, which is colour 1
    /// blended 25% toward colour 2. The position always stays below 5, so index+1 is at most 5 and
    /// stays within the array.
    /// </summary>
    private static Color GetActivityColor(double elapsedMilliseconds)
    {
        double animationPosition = (elapsedMilliseconds % ColorCycleMilliseconds) / ColorTransitionMilliseconds;
        int firstAnimationColorIndex = (int)animationPosition;
        double colorFraction = animationPosition - firstAnimationColorIndex;
        Color firstAnimationColor = ActivityColors[firstAnimationColorIndex];
        Color secondAnimationColor = ActivityColors[firstAnimationColorIndex + 1];
        return Color.FromArgb(
            (int)Math.Round(firstAnimationColor.R + ((secondAnimationColor.R - firstAnimationColor.R) * colorFraction)),
            (int)Math.Round(firstAnimationColor.G + ((secondAnimationColor.G - firstAnimationColor.G) * colorFraction)),
            (int)Math.Round(firstAnimationColor.B + ((secondAnimationColor.B - firstAnimationColor.B) * colorFraction)));
    }
    /// <summary>
    /// The timer is stopped before disposal so that no further tick invalidates a disposed control.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            m_animationTimer.Stop();
            m_animationTimer.Dispose();
            m_animationStopwatch.Stop();
        }
        base.Dispose(disposing);
    }
    #endregion
}
