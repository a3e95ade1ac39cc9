/*
 * Represents one image file in a KKListView, holding its path, an 80 by 80 thumbnail drawn once at
 * construction, a group, a selection flag, a status icon and a free Tag. Changes to Selected,
 * Group and StatusIcon are reported to the owning view, which the item collections set through the
 * internal Parent setter. An item with no Parent changes silently.
 */
using System;
using System.Drawing;

namespace Mivinex.WinForm {
	public class KKListViewItem : ICloneable {
		bool _selected = false;
		Image _statusIcon = null;
		Image _image = Properties.Resources.nophoto;
		KKListViewGroup _group;
		KKListView _parent;

		public KKListViewItem(string path, KKListViewGroup group){
			try{
				Path = path;
				// The loaded file is disposed once drawing ends, while the thumbnail lives on as a
				// separate bitmap. Any failure is swallowed, leaving Path set and Thumbnail null.
				using (Image img = Image.FromFile (path)) {
					Thumbnail = getThumbnail (img, (new Size (90, 90) - new Size (10, 10)));
				}
			}catch(Exception){
			}
			_group = group;
		}
		KKListViewItem(){
		}
		public Image StatusIcon{
			get { return _statusIcon; }
			set{
				if (_statusIcon == value)
					return;
				_statusIcon = value;
				if (Parent != null) {
					Parent.DoItemStatusIconChanged (this);
				}
			}
		}

		public KKListView Parent {
			get{ return _parent; }
			internal set{ _parent = value; }
		}

		public KKListViewGroup Group {
			get { return _group; }
			set { 
				if (_group == value)
					return;
				_group = value; 
				if (Parent != null) {
					Parent.DoItemGroupChanged(this);
				}
			}
		}
		public string Path { get; private set; }
		public Image Thumbnail { get; private set; }
		Image getThumbnail(Image image, Size size){

			Bitmap img = new Bitmap (size.Width, size.Height);
			using (Graphics g = Graphics.FromImage (img)) {
				int width;
				int height;
				int x;
				int y;

				// Fits the image inside the box, keeping its aspect ratio, and centres it. For
				// example, a 400x200 source in 80x80 gives width 80, height 40 and y 20. Square
				// sources take the else branch and fill the box.
				if (image.Width > image.Height) {
					width = size.Width;
					height = (size.Height * image.Height) / image.Width;
					x = 0;
					y = (size.Height - height) / 2;
				} else{
					width = (size.Width * image.Width) / image.Height;
					height = size.Height;
					x = (size.Width - width) / 2;
					y = 0;
				}
				g.DrawImage (image, x, y, width, height);
			}
			return img;
		}

		public object Tag { get; set; }
		public bool Selected{
			get{ return _selected; }
			set{
				if (_selected == value)
					return;
				_selected = value;
				if (Parent != null) {
					Parent.DoItemSelected (this);
				}
			}
		}
		/// <summary>
		/// Writing the fields directly copies the selection and group without raising
		/// notifications. The images are shared references, not copies.
		/// </summary>
		public object Clone(){
			return new KKListViewItem {
				_selected = _selected,
				_statusIcon = _statusIcon,
				Tag = Tag,
				_group = Group,
				Path = Path,
				Thumbnail = Thumbnail,
				Parent = Parent
			};
		}
	}
}
