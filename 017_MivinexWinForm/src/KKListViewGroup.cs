/*
 * Represents a named group within a KKListView. The group keeps no item list of its own and works
 * out its members on demand from the owning view's items.
 */
namespace Mivinex.WinForm
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    public class KKListViewGroup
    {
        #region 字段
        private bool _editable;

        private string _name;
        #endregion

        #region 构造函数
        public KKListViewGroup(string name)
        {
            this.Name = name;
        }
        #endregion

        #region 属性
        /// <summary>
        /// Only code in the same assembly can set this, and Items needs it to be non-null.
        /// </summary>
        public KKListView Parent { get; internal set; }

        public IList<KKListViewItem> Items
        {
            get
            {
                // Returns a new array of the view's items whose Group is this exact instance, so
                // items added to the view later don't appear in an array already returned.
                return this.Parent.Items.Where(p => p.Group == this).ToArray();
            }
        }

        public string Name 
        { 
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        /// <summary>
        /// 这是一个只读属性，标记界面上像素的偏移位置
        /// </summary>
        public HotArea Area { get; private set; }

        /// <summary>
        /// 参数容器，用于在UI线程和操作线程之间传递东西
        /// </summary>
        public object Tag { get; set; }
        #endregion
    }
}
