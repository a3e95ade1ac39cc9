/*
 * Exposes a COM-visible object whose public methods pass address and map-marker calls on to the
 * user control given at construction, casting that control to WPFInvitationEdit on each call.
 */
using System.Runtime.InteropServices;
using PelraVio.InvitationBuilder.Invitations.Editors;
using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.InvitationBuilder.Helper
{
    /// <summary>
    /// ComVisible exposes this class and its public methods to COM clients.
    /// </summary>
    [ComVisibleAttribute(true)]
    public class ObjectForScriptingHelper
    {
        KWPFUserControl userControl;
        public ObjectForScriptingHelper(KWPFUserControl uc)
        {
            userControl = uc;
        }

        /// <summary>
        /// Throws InvalidCastException if the stored control is not a WPFInvitationEdit; MarkerMap
        /// casts the same way.
        /// </summary>
        public void SetAddress(float lat, float lng, string province, string city, string district, string street, string streetNumber)
        {
            ((WPFInvitationEdit)(object)userControl).SetAddress(lat, lng, province, city, district, street, streetNumber);
        }

        public void MarkerMap()
        {
            ((WPFInvitationEdit)(object)userControl).MarkerMap();
        }
    }
}
