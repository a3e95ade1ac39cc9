/*
 * Base user control that gives each subclass a WPFHelper bound to itself and a white background.
 * It also declares Title and a CloseAction event for hosting code.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelraVio.WPFControls._Lib.WPFCommon
{
    public class KWPFUserControl : UserControl
    {
        protected WPFHelper wpfHelper;
        public KWPFUserControl()
        {
            // The helper is created here, so subclasses can use wpfHelper from their own
            // constructors.
            wpfHelper = new WPFHelper(this);
            //设置当前控件背景为白色
            this.Background = Brushes.White;
        }
        public virtual string Title { get; set; }

        /// <summary>
        /// 当关闭某个控件的时候
        /// </summary>
        public event Action CloseAction;
    }
}
