/*
 * Gives every derived window a WPFHelper bound to that window.
 */
namespace PelraVio.WPFControls._Lib {
    public class KWPFWindow : System.Windows.Window {
        protected WPFHelper wpfHelper;

        public KWPFWindow() {
            wpfHelper = new WPFHelper(this);
        }
    }
}
