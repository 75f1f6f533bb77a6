// Stands in for the tray application's generated image resources (icons and pictures): each one
// is a plain colored circle drawn in code, made once and kept by name.
namespace Tellerix.Application.Properties
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;

    /// <summary>
    /// Each property builds its picture on first read through Get and returns that same cached
    /// object on every later read, so all callers share one Icon or Image per name; disposing it
    /// would affect every later reader.
    /// </summary>
    internal static class Resources
    {
        private const int IconSize = 16;
        private const int ImageSize = 32;
        /// <summary>
        /// Holds icons and bitmaps together as object, keyed by resource name; MakeIcon and
        /// MakeImage cast the cached value back to the type they stored.
        /// </summary>
        private static readonly Dictionary<string, object> Cache = new Dictionary<string, object>();

        /// <summary>
        /// A sweep of 360 fills the whole circle, so Draw paints no pale background for it.
        /// </summary>
        internal static Icon SysTrayIconDefault { get { return MakeIcon("SysTrayIconDefault", Color.SteelBlue, 360); } }

        internal static Icon SyncOkStateIcon { get { return MakeIcon("SyncOkStateIcon", Color.SeaGreen, 360); } }

        internal static Icon SyncErrorStateIcon { get { return MakeIcon("SyncErrorStateIcon", Color.Firebrick, 360); } }

        internal static Icon DisconnectedStateIcon { get { return MakeIcon("DisconnectedStateIcon", Color.DimGray, 360); } }

        internal static Icon NoSyncIcon { get { return MakeIcon("NoSyncIcon", Color.Silver, 360); } }

        /// <summary>
        /// The nine frames map to sweeps of 40 to 360 degrees through MakeFrame.
        /// </summary>
        internal static Icon SystrayProgressAnimation1 { get { return MakeFrame(1); } }

        internal static Icon SystrayProgressAnimation2 { get { return MakeFrame(2); } }

        internal static Icon SystrayProgressAnimation3 { get { return MakeFrame(3); } }

        internal static Icon SystrayProgressAnimation4 { get { return MakeFrame(4); } }

        internal static Icon SystrayProgressAnimation5 { get { return MakeFrame(5); } }

        internal static Icon SystrayProgressAnimation6 { get { return MakeFrame(6); } }

        internal static Icon SystrayProgressAnimation7 { get { return MakeFrame(7); } }

        internal static Icon SystrayProgressAnimation8 { get { return MakeFrame(8); } }

        internal static Icon SystrayProgressAnimation9 { get { return MakeFrame(9); } }

        internal static Image PrivateContact { get { return MakeImage("PrivateContact", Color.SteelBlue); } }

        internal static Image PrivateContactDisabled { get { return MakeImage("PrivateContactDisabled", Color.Silver); } }

        internal static Image PrivateEvent { get { return MakeImage("PrivateEvent", Color.DarkOrange); } }

        internal static Image PrivateEventDisabled { get { return MakeImage("PrivateEventDisabled", Color.Silver); } }

        internal static Image PrivateTask { get { return MakeImage("PrivateTask", Color.SeaGreen); } }

        internal static Image PrivateTaskDisabled { get { return MakeImage("PrivateTaskDisabled", Color.Silver); } }

        /// <summary>
        /// Frame n of the sync animation: a circle filled clockwise to n ninths.
        /// </summary>
        private static Icon MakeFrame(int frame)
        {
            // Each frame has its own cache key. Frame 1 sweeps 40 degrees, frame 3 sweeps 120, and
            // frame 9 sweeps 360, so the last frame is a full circle with no background track.
            return MakeIcon("SystrayProgressAnimation" + frame, Color.SteelBlue, frame * 40);
        }

        private static Icon MakeIcon(string name, Color color, int sweep)
        {
            // The bitmap is turned into a native icon handle and wrapped in an Icon; this factory
            // runs only when the name is not yet cached.
            return (Icon)Get(name, () => Icon.FromHandle(Draw(IconSize, color, sweep).GetHicon()));
        }

        private static Image MakeImage(string name, Color color)
        {
            // Images are always full 32-pixel circles.
            return (Image)Get(name, () => Draw(ImageSize, color, 360));
        }

        private static object Get(string name, Func<object> create)
        {
            // Locking around both lookup and insert makes them one step, so two threads asking for
            // the same name at once get the same object and create runs once per name.
            lock (Cache)
            {
                object value;
                if (!Cache.TryGetValue(name, out value))
                {
                    Cache[name] = value = create();
                }

                return value;
            }
        }

        /// <summary>
        /// Draws inside a one-pixel margin: for size 16 the circle is 14 by 14 at (1, 1).
        /// </summary>
        private static Bitmap Draw(int size, Color color, int sweep)
        {
            var bitmap = new Bitmap(size, size);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (var brush = new SolidBrush(color))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                if (sweep < 360)
                {
                    // A partial sweep first gets a full light circle, so the unfilled part shows
                    // as a track behind the colored wedge.
                    graphics.FillEllipse(Brushes.LightSteelBlue, 1, 1, size - 2, size - 2);
                }

                // The start angle -90 is twelve o'clock and positive sweeps run clockwise, so a
                // sweep of 120 fills from twelve to four o'clock.
                graphics.FillPie(brush, 1, 1, size - 2, size - 2, -90, sweep);
            }

            // The graphics and brush are released, but the bitmap itself goes back to the caller,
            // either into the cache or into GetHicon.
            return bitmap;
        }
    }
}
