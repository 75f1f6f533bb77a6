// Stands in for the add-in's generated resources: the log message formats, and the toolbar icon and
// its mask drawn in code.
namespace Tellerix.Addin.Properties
{
    using System.Drawing;

    internal static class Resources
    {
        internal const string ClientConfigError = "Error reading the add-in configuration: {0}";

        internal const string SendAddError = "Error adding the email: {0}";

        private static Bitmap icon, mask;

        internal static Bitmap AddEmailToolbarIcon
        {
            get { return icon ?? (icon = Draw(Brushes.SteelBlue)); }
        }

        internal static Bitmap AddEmailToolbarIconMask
        {
            get { return mask ?? (mask = Draw(Brushes.Black)); }
        }

        private static Bitmap Draw(Brush brush)
        {
            var bitmap = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(brush == Brushes.Black ? Color.White : Color.Transparent);
                g.FillRectangle(brush, 1, 3, 14, 10);
            }

            return bitmap;
        }
    }
}
