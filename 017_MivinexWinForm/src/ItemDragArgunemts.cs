/*
 * Carries one drag of list items between SPhotoListView's handlers: the dragged items, the drop
 * target copied in before ItemDragDroping, a Cancel flag, and TargetToView for dropping into
 * same-named groups.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Mivinex.WinForm
{
    public class ItemDragArgunemts
    {
        public IList<SPhotoListViewItem> DragedItems
        {
            get; internal set;
        }

        public Int32 DragTargetIndex
        {
            get; internal set;
        }

        public SPhotoListViewGroup DragTargetGroup
        {
            get; internal set;
        }

        public Boolean Cancel { get; set; }

        public Boolean TargetToView { get; set; }

        public DragEventArgs DragEventArgs { get; set; }
    }
}
