// Stand-in for the DevExpress.Utils image collection that 007's UiMain uses (the vendor's WinForms
// library, not served here): the images are blank bitmaps of the collection's size.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace DevExpress.Utils
{
    /// <summary>The serialized images of a designer's resource file; the stand-in holds none.</summary>
    [Serializable]
    public class ImageCollectionStreamer
    {
    }

    public class ImageCollection : Component, ISupportInitialize
    {
        public ImageCollection(IContainer container)
        {
            container?.Add(this);
            this.Images = new ImageList(this);
        }

        public Size ImageSize { get; set; } = new Size(16, 16);

        public ImageCollectionStreamer ImageStream { get; set; }

        public ImageList Images { get; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>The images with their keys; naming an index that holds no image yet adds blank ones up to it.</summary>
        public class ImageList
        {
            private readonly ImageCollection _owner;
            private readonly List<Image> _images = new List<Image>();
            private readonly List<string> _keys = new List<string>();

            internal ImageList(ImageCollection owner)
            {
                this._owner = owner;
            }

            public void SetKeyName(int index, string name)
            {
                while (this._images.Count <= index)
                {
                    this._images.Add(new Bitmap(this._owner.ImageSize.Width, this._owner.ImageSize.Height));
                    this._keys.Add(null);
                }

                this._keys[index] = name;
            }
        }
    }
}
