/*
 * Passes script calls from a hosted web page on to the address editor. Each public method casts
 * the wrapped control to UCAddressEditor and forwards its arguments, so the control handed in must
 * be that editor.
 */
using PelraVio.Main.Shop.Address.Editors;
using PelraVio.WPFControls;
using PelraVio.WPFControls._Lib.WPFCommon;
using System;
using System.Runtime.InteropServices;

namespace PelraVio.Main.Shop.Address.Helper
{

    [ComVisible(true)]
	public class ObjectForScriptingHelper
	{
		private KWPFUserControl userControl;
        public ObjectForScriptingHelper(KWPFUserControl uc)
		{
			userControl = uc;
		}
        public void SetAddress(float lat, float lng, String province, String city, String district, String street, String streetNumber)
        {
            ((UCAddressEditor)userControl).SetAddress(lat, lng,  province,  city,  district,  street,  streetNumber);
        }

		public void MarkerMap()
		{
			((UCAddressEditor) userControl).MarkerMap();
		}
        
	} 
}
