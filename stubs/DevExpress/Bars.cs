// Заглушка DevExpress (DevExpress.XtraBars): менеджер панелей, панели как ToolStrip в док-контролах, всплывающие меню
// как ContextMenuStrip, кнопки со ссылками, картинками, подсказками и сочетаниями клавиш.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }
    public enum BarItemPaintStyle { Standard, Caption, CaptionInMenu, CaptionGlyph }
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public readonly BarItem Item;
        public readonly BarItemLink Link;

        public ItemClickEventArgs(BarItem item, BarItemLink link)
        {
            Item = item;
            Link = link;
        }
    }

    public class BarShortcut
    {
        public readonly Keys Key;
        public BarShortcut(Keys key) { Key = key; }
    }

    /// <summary>A link a bar or popup menu creates for an item when its links are created.</summary>
    public class LinkPersistInfo
    {
        public readonly BarItem Item;
        public readonly bool BeginGroup;

        public LinkPersistInfo(BarItem item) : this(item, false) { }

        public LinkPersistInfo(BarItem item, bool beginGroup)
        {
            Item = item;
            BeginGroup = beginGroup;
        }
    }

    public class BarItem : Component
    {
        public string Caption, Hint, Description, Name;
        public int Id;
        public Image Glyph;
        public BarShortcut ItemShortcut;
        public BarItemPaintStyle PaintStyle;
        public event ItemClickEventHandler ItemClick;
        internal readonly List<BarItemLink> Links = new List<BarItemLink>();
        BarManager manager;
        BarItemVisibility visibility;

        /// <summary>Setting it registers the item with the manager, whose form then runs it by its shortcut.</summary>
        public BarManager Manager
        {
            get { return manager; }
            set { manager = value; if (value != null && !value.Items.Contains(this)) value.Items.Add(this); }
        }

        /// <summary>Never hides every link of the item.</summary>
        public BarItemVisibility Visibility
        {
            get { return visibility; }
            set { visibility = value; Links.ForEach(l => l.Update()); }
        }

        public void PerformClick()
        {
            OnClick(null);
        }

        internal void OnClick(BarItemLink link)
        {
            if (ItemClick != null) ItemClick(this, new ItemClickEventArgs(this, link));
        }
    }

    public class BarButtonItem : BarItem { }

    /// <summary>An item shown on a bar (a ToolStripButton) or in a menu (a ToolStripMenuItem); BeginGroup puts a separator before it.</summary>
    public class BarItemLink
    {
        public readonly BarItem Item;
        readonly ToolStripItem toolItem;
        readonly ToolStripSeparator separator = new ToolStripSeparator();
        bool beginGroup;

        internal BarItemLink(BarItem item, ToolStrip strip, bool menu)
        {
            Item = item;
            toolItem = menu ? new ToolStripMenuItem() : (ToolStripItem)new ToolStripButton();
            toolItem.Text = item.Caption;
            toolItem.Image = item.Glyph;
            toolItem.ToolTipText = item.Hint ?? item.Description;
            // With a glyph, a bar button shows only the image for every paint style except
            // CaptionGlyph, so the Caption style hides the text here, unlike DevExpress, where the
            // Caption style shows the caption without the glyph.
            toolItem.DisplayStyle = !menu && item.Glyph != null && item.PaintStyle != BarItemPaintStyle.CaptionGlyph
                ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText;
            if (menu && item.ItemShortcut != null)
                ((ToolStripMenuItem)toolItem).ShortcutKeyDisplayString = new KeysConverter().ConvertToString(item.ItemShortcut.Key);
            toolItem.Click += (s, e) => item.OnClick(this);
            strip.Items.Add(separator);
            strip.Items.Add(toolItem);
            item.Links.Add(this);
            Update();
        }

        public bool BeginGroup
        {
            get { return beginGroup; }
            set { beginGroup = value; Update(); }
        }

        internal void Update()
        {
            // Only Never hides a link; OnlyInCustomizing and OnlyInRuntime both leave it shown,
            // unlike DevExpress, which shows an OnlyInCustomizing item only while the bars are
            // being customized.
            toolItem.Available = Item.Visibility != BarItemVisibility.Never;
            separator.Available = toolItem.Available && beginGroup;
        }
    }

    public class BarItemLinkCollection
    {
        readonly ToolStrip strip;
        readonly bool menu;

        internal BarItemLinkCollection(ToolStrip strip, bool menu)
        {
            this.strip = strip;
            this.menu = menu;
        }

        public BarItemLink Add(BarItem item, bool beginGroup)
        {
            return new BarItemLink(item, strip, menu) { BeginGroup = beginGroup };
        }
    }

    /// <summary>
    /// No code in this stub reads these options, unlike DevExpress, where UseWholeRow stretches a
    /// bar over its dock row and DrawDragBorder draws its drag handle.
    /// </summary>
    public class BarOptions { public bool AllowQuickCustomization = true, DisableCustomization, DrawDragBorder = true, UseWholeRow; }

    /// <summary>A toolbar: a ToolStrip the manager puts in the dock control of its DockStyle.</summary>
    public class Bar
    {
        internal readonly ToolStrip Strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
        public string BarName, Text;
        /// <summary>
        /// DockCol and DockRow are never read: bars stack in their dock control in the order of
        /// Bars, unlike DevExpress, which places each bar by these values.
        /// </summary>
        public int DockCol, DockRow;
        public BarDockStyle DockStyle = BarDockStyle.Top;
        public readonly List<LinkPersistInfo> LinksPersistInfo = new List<LinkPersistInfo>();
        public readonly BarOptions OptionsBar = new BarOptions();
        internal BarDockControl DockControl;
        bool visible = true, linksCreated;

        public bool Visible
        {
            get { return visible; }
            set { visible = Strip.Visible = value; if (DockControl != null) DockControl.Fit(); }
        }

        public BarItemLink AddItem(BarItem item)
        {
            return new BarItemLink(item, Strip, false);
        }

        internal void CreateLinks()
        {
            if (linksCreated) return;
            linksCreated = true;
            foreach (LinkPersistInfo info in LinksPersistInfo) AddItem(info.Item).BeginGroup = info.BeginGroup;
        }
    }

    /// <summary>Holds the bars docked on one side of the manager's form and takes their height (or width).</summary>
    public class BarDockControl : Control
    {
        internal readonly List<Bar> Bars = new List<Bar>();

        internal void Fit()
        {
            int size = Bars.Where(b => b.Visible).Sum(b => Dock == DockStyle.Left || Dock == DockStyle.Right ? b.Strip.Width : b.Strip.Height);
            if (Dock == DockStyle.Left || Dock == DockStyle.Right) Width = size;
            else Height = size;
        }
    }

    /// <summary>
    /// Creates the links of its bars (on EndInit or ForceLinkCreate), docks each bar and runs an item when its
    /// shortcut is pressed while the focus is inside Form.
    /// </summary>
    public class BarManager : Component, ISupportInitialize, IMessageFilter
    {
        public readonly List<Bar> Bars = new List<Bar>();
        public readonly List<BarDockControl> DockControls = new List<BarDockControl>();
        public readonly List<BarItem> Items = new List<BarItem>();
        /// <summary>
        /// These flags are never read, so no toolbar customization or toolbars popup ever opens,
        /// unlike DevExpress.
        /// </summary>
        public bool AllowCustomization = true, AllowQuickCustomization = true, AllowShowToolbarsPopup = true;
        public int MaxItemId;
        public Control Form;
        bool filtering;

        public BarManager() { }

        public BarManager(IContainer container)
        {
            container.Add(this);
        }

        public void BeginInit() { }

        public void EndInit()
        {
            ForceLinkCreate();
        }

        public void ForceLinkCreate()
        {
            foreach (Bar bar in Bars)
            {
                bar.CreateLinks();
                if (bar.DockControl != null) continue;
                // The dock control is matched by name, so a Standalone bar finds none and is never
                // shown, unlike DevExpress, which puts such a bar in a standalone dock control.
                bar.DockControl = DockControls.FirstOrDefault(d => d.Dock.ToString() == bar.DockStyle.ToString());
                if (bar.DockControl == null) continue;
                bar.Strip.Dock = bar.DockControl.Dock;
                bar.DockControl.Bars.Add(bar);
                bar.DockControl.Controls.Add(bar.Strip);
                bar.DockControl.Fit();
            }
            if (filtering) return;
            filtering = true;
            Application.AddMessageFilter(this);
            if (Form != null) Form.Disposed += (s, e) => Application.RemoveMessageFilter(this);
        }

        public bool PreFilterMessage(ref Message m)
        {
            const int WM_KEYDOWN = 0x100, WM_SYSKEYDOWN = 0x104;
            if (m.Msg != WM_KEYDOWN && m.Msg != WM_SYSKEYDOWN || Form == null) return false;
            Control target = Control.FromChildHandle(m.HWnd);
            if (target == null || target != Form && !Form.Contains(target)) return false;
            Keys keys = (Keys)(int)m.WParam | Control.ModifierKeys;
            BarItem item = Items.FirstOrDefault(i => i.ItemShortcut != null && i.ItemShortcut.Key == keys && i.Visibility != BarItemVisibility.Never);
            if (item == null) return false;
            item.PerformClick();
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            Application.RemoveMessageFilter(this);
            base.Dispose(disposing);
        }
    }

    /// <summary>A context menu (a ContextMenuStrip) whose links come from LinksPersistInfo on EndInit.</summary>
    public class PopupMenu : Component, ISupportInitialize
    {
        internal readonly ContextMenuStrip Menu = new ContextMenuStrip();
        public readonly List<LinkPersistInfo> LinksPersistInfo = new List<LinkPersistInfo>();
        public readonly BarItemLinkCollection ItemLinks;
        public BarManager Manager;
        public string Name;

        public PopupMenu()
        {
            ItemLinks = new BarItemLinkCollection(Menu, true);
        }

        public PopupMenu(IContainer container) : this()
        {
            container.Add(this);
        }

        public void BeginInit() { }

        public void EndInit()
        {
            foreach (LinkPersistInfo info in LinksPersistInfo) ItemLinks.Add(info.Item, info.BeginGroup);
        }

        public void ShowPopup(Point point)
        {
            Menu.Show(point);
        }
    }
}
