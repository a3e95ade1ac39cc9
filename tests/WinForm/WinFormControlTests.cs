using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mivinex.WinForm;
using Xunit;

namespace PelraVio.Tests.WinForm
{
    /// <summary>
    /// Mivinex.WinForm controls in a shown form under Xvfb. Mouse and drag events are raised through
    /// the controls' protected On* handlers, with the pointer really placed for the hot areas that
    /// read it; a drag starts from the payload the control's own DoDragDrop would carry.
    /// </summary>
    public class WinFormControlTests : IDisposable
    {
        readonly Form _form = new Form { StartPosition = FormStartPosition.Manual, Location = Point.Empty, Size = new Size(620, 460) };

        public WinFormControlTests() { _form.Show(); }

        public void Dispose() { _form.Dispose(); }

        T Host<T>(T control) where T : Control
        {
            _form.Controls.Add(control);
            Application.DoEvents();
            return control;
        }

        static void Raise(Control c, string handler, EventArgs e)
        {
            c.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null)
                .Invoke(c, new object[] { e });
        }

        /// <summary>Puts the pointer at a client point of c and raises the mouse handler there.</summary>
        static void Mouse(Control c, string handler, int x, int y)
        {
            Cursor.Position = c.PointToScreen(new Point(x, y));
            Raise(c, handler, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        static DragEventArgs Drag(IDataObject data, Control c, int x, int y)
        {
            var p = c.PointToScreen(new Point(x, y));
            return new DragEventArgs(data, 1, p.X, p.Y, DragDropEffects.Move, DragDropEffects.None);
        }

        static Bitmap Photo() { return new Bitmap(60, 40); }

        static KKListViewItem[] KKItems(params string[] pathsAndGroups)
        {
            // "1:A" is the item with path 1 in a group named A; every item brings its own group object.
            return pathsAndGroups.Select(s => new KKListViewItem(s.Split(':')[0], new KKListViewGroup(s.Split(':')[1]))).ToArray();
        }

        static IEnumerable<string> Paths(IEnumerable<KKListViewItem> items) { return items.Select(i => i.Path); }

        static IEnumerable<object> Tags(IEnumerable<SPhotoListViewItem> items) { return items.Select(i => i.Tag); }

        SPhotoListView PhotoView(int height, params string[] tagsAndGroups)
        {
            var view = Host(new SPhotoListView { Size = new Size(600, height) });
            view.LoadItems(tagsAndGroups.Select(s => new SPhotoListViewItem(Photo(), new SPhotoListViewGroup(s.Split(':')[1])) { Tag = s.Split(':')[0] }).ToList());
            return view;
        }

        [Fact]
        public void Items_gather_in_groups_by_name_and_groups_stack_in_order()
        {
            var kk = Host(new KKListView { Size = new Size(600, 400) });
            kk.LoadItems(KKItems("1:A", "2:B", "3:A"));
            Assert.Equal(new[] { "A", "B" }, kk.Groups.Select(g => g.Name));
            Assert.Equal(new[] { "1", "3" }, Paths(kk.Groups[0].Items));
            Assert.Same(kk.Groups[1], kk.Items[1].Group);

            // 600 wide: (600 - 14) / 110 = 5 thumbnails a row, so item 6 opens a second row.
            var view = PhotoView(400, "a:A", "b:A", "c:A", "d:A", "e:A", "f:A", "x:B");
            var a = view.Groups[0];
            var b = view.Groups[1];
            Assert.Equal(new object[] { "x" }, Tags(b.Items));
            Assert.Equal(35 + 2 * 110 + 14, a.Height);
            Assert.Equal(a.Height, b.GroupHeader.Top);
            var f = view.Items[5].PictureBox;
            Assert.Equal(new Point(17, 35 + 17 + 110), f.Location);
            Assert.Same(view.Panel, f.Parent);
        }

        [Fact]
        public void Rubber_band_selects_the_items_it_reaches_and_nav_menu_keeps_one_selection()
        {
            var kk = Host(new KKListView { Size = new Size(600, 400) });
            kk.LoadItems(KKItems("1:A", "2:A", "3:A"));
            kk.Items[2].Selected = true;
            // Items sit at x 17, 127, 237 and y 52, 90 square; the band must reach 10 px into one.
            Mouse(kk, "OnMouseDown", 5, 40);
            Assert.Empty(kk.SelectedItems);
            Mouse(kk, "OnMouseMove", 130, 100);
            Assert.Equal(new[] { "1" }, Paths(kk.SelectedItems));
            Mouse(kk, "OnMouseMove", 250, 100);
            Mouse(kk, "OnMouseUp", 250, 100);
            Assert.Equal(new[] { "1", "2", "3" }, Paths(kk.SelectedItems));

            // A view scrolled by 200: the band from client (5,100) to (100,150) covers panel rows
            // 300..350, which only the third row (272..362) reaches.
            var view = PhotoView(300, Enumerable.Range(0, 25).Select(i => i + ":A").ToArray());
            view.AutoScrollPosition = new Point(0, 200);
            Application.DoEvents();
            Assert.Equal(-200, view.Panel.Top);
            Mouse(view.Panel, "OnMouseDown", 5, 300);
            Mouse(view, "OnMouseMove", 100, 150);
            Mouse(view, "OnMouseUp", 100, 150);
            Assert.Equal(new object[] { "10" }, Tags(view.SelectedItems));

            var nav = Host(new NavMenu());
            var first = new ToolStripMenuItem("first");
            var second = new ToolStripMenuItem("second");
            var parent = new ToolStripMenuItem("parent", null, new ToolStripMenuItem("child"));
            nav.Items.AddRange(new ToolStripItem[] { first, second, parent });
            foreach (var item in new[] { first, second, parent })
                Raise(nav, "OnItemClicked", new ToolStripItemClickedEventArgs(item));
            Assert.Same(second, nav.SelectionItem);
            Assert.Equal(Color.CornflowerBlue, second.BackColor);
            Assert.Equal(Color.Transparent, first.BackColor);
        }

        [Fact]
        public void Dropping_dragged_items_reorders_them_at_the_nearest_gap()
        {
            var kk = Host(new KKListView { Size = new Size(600, 400) });
            kk.LoadItems(KKItems("1:A", "2:A", "3:A", "4:A"));
            kk.Items[0].Selected = true;
            var args = new KKListView.ItemDragArgunemts();
            typeof(KKListView.ItemDragArgunemts).GetProperty("DragedItems").SetValue(args, kk.SelectedItems);
            var data = new DataObject(args);
            // Right half of item 3 (x 237..327): insert after it.
            Raise(kk, "OnDragOver", Drag(data, kk, 300, 90));
            Raise(kk, "OnDragDrop", Drag(data, kk, 300, 90));
            Assert.Equal(new[] { "2", "3", "1", "4" }, Paths(kk.Items));

            var view = PhotoView(400, "a:A", "b:A", "c:A", "d:A");
            view.Groups.Add(new SPhotoListViewGroup("empty"));
            view.ReRender();
            view.Items[1].Selected = true;
            var photos = new DataObject(view.SelectedItems);
            Raise(view, "OnDragEnter", Drag(photos, view, 0, 0));
            Raise(view, "OnDragOver", Drag(photos, view, 400, 90));
            Raise(view, "OnDragDrop", Drag(photos, view, 400, 90));
            Assert.Equal(new object[] { "a", "c", "d", "b" }, Tags(view.Items));

            // Next to itself nothing moves, and the drop mark goes away all the same.
            Func<Panel> mark = () => view.Panel.Controls.OfType<Panel>().SingleOrDefault(p => p.Width == 2);
            Raise(view, "OnDragOver", Drag(photos, view, 360, 90));
            Assert.NotNull(mark());
            Raise(view, "OnDragDrop", Drag(photos, view, 360, 90));
            Assert.Equal(new object[] { "a", "c", "d", "b" }, Tags(view.Items));
            Assert.Null(mark());

            // Over the blank space below the groups there is no target: the mark goes and nothing moves.
            int below = view.Groups.Max(g => g.Top + g.Height) + 10;
            Raise(view, "OnDragOver", Drag(photos, view, 400, 90));
            Raise(view, "OnDragOver", Drag(photos, view, 400, below));
            Assert.Null(mark());
            Raise(view, "OnDragDrop", Drag(photos, view, 400, below));
            Assert.Equal(new object[] { "a", "c", "d", "b" }, Tags(view.Items));

            // Over the empty second group the mark stands inside that group, then the item joins it.
            var empty = view.Groups[1];
            Raise(view, "OnDragOver", Drag(photos, view, 30, empty.Top + 20));
            Assert.True(mark().Top >= empty.Top && mark().Bottom <= empty.Top + empty.Height && mark().Height > 0,
                "mark " + mark().Bounds + " outside group at " + empty.Top + "+" + empty.Height);
            Raise(view, "OnDragDrop", Drag(photos, view, 30, empty.Top + 20));
            Assert.Equal(new object[] { "b" }, Tags(empty.Items));
        }

        [Fact]
        public void Hot_areas_answer_only_inside_their_rectangle_and_once_per_layout()
        {
            var host = Host(new Panel { Size = new Size(200, 200) });
            var area = new HotArea(host, new Rectangle(10, 10, 50, 50));
            int clicks = 0, enters = 0;
            area.MouseClick += a => clicks++;
            area.MouseEnter += a => enters++;
            Mouse(host, "OnMouseMove", 20, 20);
            Mouse(host, "OnMouseDown", 20, 20);
            Mouse(host, "OnMouseUp", 100, 100);
            Mouse(host, "OnMouseDown", 20, 20);
            Mouse(host, "OnMouseUp", 40, 40);
            Assert.Equal(1, clicks);
            Assert.Equal(1, enters);

            // After several layouts a press on an item still selects it alone, and a header
            // button click is handled once, by the areas of the current layout.
            var kk = Host(new KKListView { Size = new Size(600, 400) });
            kk.LoadItems(KKItems("1:A", "2:A"));
            kk.Refresh();
            kk.Refresh();
            kk.Items[0].Selected = true;
            Mouse(kk, "OnMouseDown", 150, 80);
            Mouse(kk, "OnMouseUp", 150, 80);
            Assert.Equal(new[] { "2" }, Paths(kk.SelectedItems));
            var updating = new List<KKListViewGroup>();
            var deleting = new List<KKListViewGroup>();
            kk.GroupUpdating += (s, e) => updating.Add(e.Group);
            kk.GroupDeleteing += (s, e) => deleting.Add(e.Group);
            // Header buttons, 70 wide from the right edge: edit at W-160, delete at W-90.
            int w = kk.ClientSize.Width;
            Mouse(kk, "OnMouseDown", w - 125, 15);
            Mouse(kk, "OnMouseUp", w - 125, 15);
            Mouse(kk, "OnMouseDown", w - 55, 15);
            Mouse(kk, "OnMouseUp", w - 55, 15);
            Assert.Equal(new[] { "A" }, updating.Select(g => g.Name));
            Assert.Equal(new[] { "A" }, deleting.Select(g => g.Name));
        }

        public class Page : RichUserControl
        {
            public Page(int id) { Title = "Page " + id; }
        }

        [Fact]
        public void Tabs_open_once_per_arguments_go_after_the_selected_one_and_close_to_a_neighbour()
        {
            var tabs = Host(new STabContainer { Size = new Size(600, 400) });
            var t1 = tabs.AddTab<Page>(101);
            var t2 = tabs.AddTab<Page>(102);
            Assert.Same(t1, tabs.AddTab<Page>(101));
            Assert.Same(t1, tabs.SelectedTab);
            Assert.True(t1.ContentControl.Visible && !t2.ContentControl.Visible);
            var t3 = tabs.AddTab<Page>(103);
            Assert.Equal(new[] { t1, t3, t2 }, tabs.Items);
            Assert.Equal(new[] { 0, 100, 200 }, tabs.Items.Select(t => t.TabButton.Left));
            Assert.Equal("Page ...", t3.Text);

            ((Button)t3.TabButton.Controls[0]).PerformClick();
            Assert.Equal(new[] { t1, t2 }, tabs.Items);
            Assert.Same(t2, tabs.SelectedTab);
            Assert.Equal(100, t2.TabButton.Left);
            var t4 = tabs.AddTab<Page>(103);
            Assert.NotSame(t3, t4);

            // Closing a tab left of the selected one: a new tab still goes right after it.
            var t5 = tabs.AddTab<Page>(104);
            t4.Select();
            ((Button)t1.TabButton.Controls[0]).PerformClick();
            Assert.Equal(new[] { t2, t4, tabs.AddTab<Page>(105), t5 }, tabs.Items);

            // Another container opens its own tab for the same page and arguments.
            var other = Host(new STabContainer { Size = new Size(600, 400) });
            Assert.NotSame(t2, other.AddTab<Page>(102));
            Assert.Single(other.Items);
        }
    }
}
