// Stand-in for the DevExpress.XtraBars types that 007's UiMain uses (the vendor's WinForms library,
// not served here), built on plain WinForms: each bar shows as a tool strip in the dock control of its
// side, a sub item as a drop-down, a static item as a label. A click raises the item's ItemClick,
// Visibility shows or hides the item, Caption is its text. Images are left out (blank).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public enum BarDockStyle
    {
        None,
        Left,
        Top,
        Right,
        Bottom,
        Standalone
    }

    public enum BarButtonStyle
    {
        Default,
        DropDown,
        Check,
        CheckDropDown
    }

    public enum BarItemVisibility
    {
        Always,
        Never,
        OnlyInCustomizing,
        OnlyInRuntime
    }

    public enum BarItemPaintStyle
    {
        Standard,
        Caption,
        CaptionInMenu,
        CaptionGlyph
    }

    public enum BarItemLinkAlignment
    {
        Default,
        Left,
        Right
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        /// <summary>
        /// The link and mouse button are dropped here, while the DevExpress class also exposes the
        /// clicked link through its Link property.
        /// </summary>
        public ItemClickEventArgs(BarItem item, ToolStripItem link, MouseButtons button)
        {
            this.Item = item;
        }

        public BarItem Item { get; }
    }

    public class ItemCollection<T> : Collection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                this.Add(item);
            }
        }
    }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item)
        {
            this.Item = item;
        }

        public BarItem Item { get; }
    }

    /// <summary>
    /// These options are only stored in this stub and change nothing on screen, unlike DevExpress,
    /// where they control the bar's look and behavior.
    /// </summary>
    public class BarOptions
    {
        public bool AllowQuickCustomization { get; set; }

        public bool DisableClose { get; set; }

        public bool DisableCustomization { get; set; }

        public bool DrawDragBorder { get; set; }

        public bool UseWholeRow { get; set; }
    }

    public class Bar
    {
        public string BarName { get; set; }

        public int DockCol { get; set; }

        public int DockRow { get; set; }

        public BarDockStyle DockStyle { get; set; }

        public ItemCollection<LinkPersistInfo> LinksPersistInfo { get; } = new ItemCollection<LinkPersistInfo>();

        public BarOptions OptionsBar { get; } = new BarOptions();

        public string Text { get; set; }

        internal ToolStrip CreateStrip()
        {
            // Every strip is docked Top inside its dock control, also for Left and Right bars,
            // which DevExpress draws vertically; DockCol is ignored here.
            var strip = new ToolStrip { Dock = System.Windows.Forms.DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, ShowItemToolTips = false, Text = this.Text };
            foreach (var link in this.LinksPersistInfo)
            {
                strip.Items.Add(link.Item.CreateLink(false));
            }

            return strip;
        }
    }

    public class BarItemImageOptions
    {
        /// <summary>
        /// The index is stored but no image is ever drawn here, whereas DevExpress shows the image
        /// it selects from the manager's Images.
        /// </summary>
        public int ImageIndex { get; set; } = -1;
    }

    /// <summary>An item shown by one tool-strip item (its link) in each bar or menu that lists it.</summary>
    public abstract class BarItem : Component
    {
        private readonly List<ToolStripItem> _links = new List<ToolStripItem>();
        private string _caption;
        private BarItemVisibility _visibility;

        public event ItemClickEventHandler ItemClick;

        public string Caption
        {
            get => this._caption;
            set
            {
                this._caption = value;
                this._links.ForEach(l => l.Text = value);
            }
        }

        public int Id { get; set; }

        public BarItemImageOptions ImageOptions { get; } = new BarItemImageOptions();

        public string Name { get; set; }

        public BarItemPaintStyle PaintStyle { get; set; }

        public BarItemLinkAlignment Alignment { get; set; }

        public BarItemVisibility Visibility
        {
            get => this._visibility;
            set
            {
                this._visibility = value;
                // Only Never hides the link here; OnlyInCustomizing still shows it at run time,
                // unlike DevExpress, which shows such an item only while customizing.
                this._links.ForEach(l => l.Available = value != BarItemVisibility.Never);
            }
        }

        internal BarManager Manager { get; set; }

        protected IEnumerable<ToolStripItem> Links => this._links;

        internal ToolStripItem CreateLink(bool inMenu)
        {
            var link = this.CreateToolStripItem(inMenu);
            link.Text = this.Caption;
            link.Available = this.Visibility != BarItemVisibility.Never;
            if (this.Alignment == BarItemLinkAlignment.Right)
            {
                link.Alignment = ToolStripItemAlignment.Right;
            }

            link.Click += (s, e) => this.OnClick(s as ToolStripItem);
            this._links.Add(link);
            return link;
        }

        protected abstract ToolStripItem CreateToolStripItem(bool inMenu);

        protected virtual void OnClick(ToolStripItem link)
        {
            this.ItemClick?.Invoke(this, new ItemClickEventArgs(this, link, Control.MouseButtons));
        }
    }

    public class BarButtonItem : BarItem
    {
        private bool _down;

        public BarButtonStyle ButtonStyle { get; set; }

        public int GroupIndex { get; set; }

        /// <summary>Pressed state of a check button; one of a group is down at a time.</summary>
        public bool Down
        {
            get => this._down;
            set
            {
                this._down = value;
                foreach (var link in this.Links)
                {
                    if (link is ToolStripButton button)
                    {
                        button.Checked = value;
                    }
                    else if (link is ToolStripMenuItem menuItem)
                    {
                        menuItem.Checked = value;
                    }
                }
            }
        }

        protected override ToolStripItem CreateToolStripItem(bool inMenu)
        {
            ToolStripItem item = inMenu ? (ToolStripItem)new ToolStripMenuItem { Checked = this.Down } : new ToolStripButton { Checked = this.Down };
            return item;
        }

        protected override void OnClick(ToolStripItem link)
        {
            if (this.ButtonStyle == BarButtonStyle.Check || this.ButtonStyle == BarButtonStyle.CheckDropDown)
            {
                if (this.GroupIndex != 0 && this.Manager != null)
                {
                    foreach (var other in this.Manager.Items.OfType<BarButtonItem>().Where(i => i != this && i.GroupIndex == this.GroupIndex))
                    {
                        other.Down = false;
                    }

                    this.Down = true;
                }
                else
                {
                    this.Down = !this.Down;
                }
            }

            base.OnClick(link);
        }
    }

    public class BarSubItem : BarItem
    {
        public ItemCollection<LinkPersistInfo> LinksPersistInfo { get; } = new ItemCollection<LinkPersistInfo>();

        protected override ToolStripItem CreateToolStripItem(bool inMenu)
        {
            ToolStripDropDownItem item = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton();
            foreach (var link in this.LinksPersistInfo)
            {
                item.DropDownItems.Add(link.Item.CreateLink(true));
            }

            return item;
        }
    }

    public class BarStaticItem : BarItem
    {
        protected override ToolStripItem CreateToolStripItem(bool inMenu)
        {
            return new ToolStripLabel();
        }
    }

    /// <summary>The strip of one side of the form that holds the bars docked there.</summary>
    public class BarDockControl : Control
    {
        public BarManager Manager { get; set; }
    }

    /// <summary>Holds the bars and items; when initialized, puts each bar as a tool strip into its side's dock control.</summary>
    public class BarManager : Component, ISupportInitialize
    {
        public BarManager(IContainer container)
        {
            container?.Add(this);
        }

        public bool AllowCustomization { get; set; }

        public ItemCollection<Bar> Bars { get; } = new ItemCollection<Bar>();

        public ItemCollection<BarDockControl> DockControls { get; } = new ItemCollection<BarDockControl>();

        public Control Form { get; set; }

        public object Images { get; set; }

        public ItemCollection<BarItem> Items { get; } = new ItemCollection<BarItem>();

        public int MaxItemId { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            foreach (var item in this.Items)
            {
                item.Manager = this;
            }

            foreach (var dockControl in this.DockControls)
            {
                var bars = this.Bars.Where(b => SideOf(b.DockStyle) == dockControl.Dock).OrderByDescending(b => b.DockRow).ToList();
                var height = 0;
                foreach (var bar in bars)
                {
                    var strip = bar.CreateStrip();
                    dockControl.Controls.Add(strip);
                    height += strip.PreferredSize.Height;
                }

                if (dockControl.Dock == DockStyle.Top || dockControl.Dock == DockStyle.Bottom)
                {
                    dockControl.Height = height;
                }
            }
        }

        private static DockStyle SideOf(BarDockStyle style)
        {
            switch (style)
            {
                case BarDockStyle.Top:
                    return DockStyle.Top;
                case BarDockStyle.Bottom:
                    return DockStyle.Bottom;
                case BarDockStyle.Left:
                    return DockStyle.Left;
                case BarDockStyle.Right:
                    return DockStyle.Right;
                default:
                    return DockStyle.None;
            }
        }
    }
}
