using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using Mivinex.WinForm;

namespace Mivinex.WinForm.Example
{
    /// <summary>
    /// One window with the library's controls on a few generated photos: a NavMenu that opens
    /// reusable STabContainer tabs, a page with a grouped KKListView and SPhotoListView, and a
    /// KButton that opens the KPictureView viewer (double-clicking a KKListView photo does too).
    /// </summary>
    static class Program
    {
        static readonly string[] Photos = new string[6];

        [STAThread]
        static void Main()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mivinex-example");
            Directory.CreateDirectory(dir);
            Color[] colors = { Color.SteelBlue, Color.IndianRed, Color.SeaGreen, Color.Goldenrod, Color.MediumPurple, Color.Teal };
            for (int i = 0; i < Photos.Length; i++)
            {
                Photos[i] = Path.Combine(dir, "photo" + (i + 1) + ".png");
                using (var bmp = new Bitmap(320, 240))
                using (var g = Graphics.FromImage(bmp))
                using (var brush = new LinearGradientBrush(new Rectangle(0, 0, 320, 240), colors[i], Color.White, 45f))
                {
                    g.FillRectangle(brush, 0, 0, 320, 240);
                    g.DrawString("Photo " + (i + 1), new Font(FontFamily.GenericSansSerif, 28), Brushes.Black, 60, 90);
                    bmp.Save(Photos[i]);
                }
            }
            Application.Run(new MainForm());
        }

        class MainForm : Form
        {
            public MainForm()
            {
                Text = "Mivinex.WinForm example";
                Size = new Size(1000, 640);
                var tabs = new STabContainer { Dock = DockStyle.Fill };
                var nav = new NavMenu { Dock = DockStyle.Left, Width = 130 };
                nav.Items.Add("Photos");
                nav.Items.Add("Notes");
                nav.SelectionItemChanging += (last, item) =>
                {
                    if (item.Text == "Photos") tabs.AddTab<PhotoPage>();
                    else tabs.AddTab<NotePage>(item.Text);
                };
                var viewer = new KButton { Text = "View photos", Dock = DockStyle.Top, Height = 36 };
                viewer.NormalAppearance.BackColor = Color.CornflowerBlue;
                viewer.HoverAppearance.BackColor = Color.RoyalBlue;
                viewer.ForeColor = Color.White;
                viewer.KAppearance = KButton.KButttonAppearance.NORMAL;
                viewer.Click += (s, e) =>
                {
                    var list = new KPictureList();
                    foreach (var p in Photos) list.Add(p, p);
                    KPictureView.Show(list, Photos[0]);
                };
                Controls.Add(tabs);
                Controls.Add(viewer);
                Controls.Add(nav);
                nav.SelectionItem = nav.Items[1];
                nav.SelectionItem = nav.Items[0];
            }
        }

        public class PhotoPage : RichUserControl
        {
            public PhotoPage()
            {
                Title = "Photos";
                var kk = new KKListView { Dock = DockStyle.Left, Width = 420, BackColor = Color.White };
                var sp = new SPhotoListView { Dock = DockStyle.Fill };
                Controls.Add(sp);
                Controls.Add(kk);
                var studio = new KKListViewGroup("Studio");
                var outdoor = new KKListViewGroup("Outdoor");
                kk.Groups.Add(studio);
                kk.Groups.Add(outdoor);
                var portraits = new SPhotoListViewGroup("Portraits") { };
                var family = new SPhotoListViewGroup("Family");
                sp.Groups.Add(portraits);
                sp.Groups.Add(family);
                family.Editable = true;
                for (int i = 0; i < Photos.Length; i++)
                {
                    kk.Items.Add(Photos[i], i < 4 ? studio : outdoor);
                    sp.Items.Add(Image.FromFile(Photos[i]), i % 2 == 0 ? portraits : family);
                }
                kk.Items[1].Selected = true;
            }
        }

        public class NotePage : RichUserControl
        {
            public NotePage(string name)
            {
                Title = name;
                Controls.Add(new Label { Text = "Opened from the NavMenu; choosing it again reuses this tab.", Dock = DockStyle.Fill });
            }
        }
    }
}
