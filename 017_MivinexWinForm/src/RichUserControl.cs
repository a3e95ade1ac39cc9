using System.Windows.Forms;


namespace Mivinex.WinForm
{
    /// <summary>
    /// 每个界面应该继承这个类
    /// </summary>
    public class RichUserControl : UserControl
    {
        /// <summary>
        /// 标题
        /// </summary>
        public virtual string Title { get; set; }
    }
}
