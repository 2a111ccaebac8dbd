// Заглушка DevExpress (DevExpress.Utils, DevExpress.Data, DevExpress.XtraEditors): коллекции картинок из .resx,
// форматы отображения, порядок сортировки, базовый UserControl, окно сообщений и редакторы ячеек сетки.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
}

namespace DevExpress.Utils
{
    public enum FormatType { None, Numeric, DateTime, Custom }

    /// <summary>Display format: FormatString is a .NET format ("dd.MM.yyyy") or a composite one ("{0:dd.MM.yyyy}").</summary>
    public class FormatInfo
    {
        public string FormatString = "";
        public FormatType FormatType;

        internal string GetDisplayText(object value)
        {
            if (value == null || value is DBNull) return "";
            if (FormatType == FormatType.None || string.IsNullOrEmpty(FormatString)) return Convert.ToString(value);
            if (FormatString.Contains("{0")) return string.Format(FormatString, value);
            IFormattable f = value as IFormattable;
            return f != null ? f.ToString(FormatString, null) : value.ToString();
        }
    }

    /// <summary>The images of an ImageCollection as a .resx stores them: one PNG strip of square images side by side.</summary>
    [TypeConverter(typeof(ImageCollectionStreamerConverter))]
    public class ImageCollectionStreamer
    {
        internal readonly List<Image> Images = new List<Image>();

        public ImageCollectionStreamer(byte[] data)
        {
            using (Bitmap strip = new Bitmap(new MemoryStream(data)))
                for (int x = 0; x + strip.Height <= strip.Width; x += strip.Height)
                    Images.Add(strip.Clone(new Rectangle(x, 0, strip.Height, strip.Height), strip.PixelFormat));
        }
    }

    /// <summary>Lets a .resx entry of mimetype application/x-microsoft.net.object.bytearray.base64 become a streamer.</summary>
    public class ImageCollectionStreamerConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(byte[]) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return value is byte[] ? new ImageCollectionStreamer((byte[])value) : base.ConvertFrom(context, culture, value);
        }
    }

    public class ImageCollectionImages : List<Image>
    {
        /// <summary>Names the image at index; an index past the last image throws.</summary>
        public void SetKeyName(int index, string name) { this[index].Tag = name; }
    }

    public class ImageCollection : Component, ISupportInitialize
    {
        readonly ImageCollectionImages images = new ImageCollectionImages();

        public ImageCollectionImages Images { get { return images; } }

        public ImageCollectionStreamer ImageStream
        {
            set { images.Clear(); images.AddRange(value.Images); }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraEditors
{
    public class XtraUserControl : UserControl { }

    public static class XtraMessageBox
    {
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public class ImageComboBoxItem
    {
        public string Description;
        public object Value;
        public int ImageIndex;

        public ImageComboBoxItem(string description, object value, int imageIndex)
        {
            Description = description;
            Value = value;
            ImageIndex = imageIndex;
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : Component, ISupportInitialize
    {
        public string Name;
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A grid column edited by it wraps its text over several lines.</summary>
    public class RepositoryItemMemoEdit : RepositoryItem { }

    /// <summary>A grid column edited by it shows the image and description of the item whose Value is stored.</summary>
    public class RepositoryItemImageComboBox : RepositoryItem
    {
        /// <summary>An ImageList or an ImageCollection.</summary>
        public object SmallImages;
        public readonly List<ImageComboBoxItem> Items = new List<ImageComboBoxItem>();
        readonly Dictionary<int, Image> listImages = new Dictionary<int, Image>();

        internal ImageComboBoxItem Find(object value)
        {
            return Items.Find(i => Equals(i.Value, value));
        }

        /// <summary>The image at index of SmallImages; an ImageList hands out a copy per call, so each is taken once.</summary>
        internal Image GetImage(int index)
        {
            Image image;
            ImageList list = SmallImages as ImageList;
            if (list != null)
            {
                if (!listImages.TryGetValue(index, out image))
                    listImages[index] = image = index >= 0 && index < list.Images.Count ? list.Images[index] : null;
                return image;
            }
            Utils.ImageCollection collection = SmallImages as Utils.ImageCollection;
            return collection != null && index >= 0 && index < collection.Images.Count ? collection.Images[index] : null;
        }
    }
}
