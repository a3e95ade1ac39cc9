/*
 * Resolves addresses through the Baidu Map geocoder web service. One method turns an address
 * string into coordinates, and the other turns a latitude/longitude pair into an address. Both
 * send a GET to the v2 geocoder path with the ak key appended and deserialize the raw response
 * text themselves. Both log and return null when the response has no content or cannot be parsed.
 */
using PelraVio.SDK.Models.Shop.Address;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Serializable;
using Microsoft.VisualBasic;
using System;

namespace PelraVio.Main.Shop.Address.Helper
{
    public class AddressHelper
    {
        public static string ak = "YOUR_BAIDU_MAP_AK";

        public static MGEO FindGEOByAddressStr(string address)
        {
            SRestRequest baiduRequest = new SRestRequest("http://api.map.baidu.com");
            // The address is put into the query string exactly as given, and output=json asks for
            // a JSON body.
            IResult<MGEO> result = baiduRequest.GET<MGEO>("/geocoder/v2/?address=" + address + "&output=json&ak="+ak);
            string jsonresult;
            if (result.content != null)
            {
                try
                {
                    jsonresult = result.content;
                    return JsonHelper.Deserialize<MGEO>(jsonresult);
                }
                catch (Exception e)
                {
                    PelraVio.SDK.SoftEnv.Logger.Error(e);
                    return null;
                }
            }
            else
            {
                PelraVio.SDK.SoftEnv.Logger.Info(result.msg);
                return null;
            }

        }
        public static MAddress FindAddressByLocation(Location location)
        {
            SRestRequest baiduRequest = new SRestRequest("http://api.map.baidu.com");
            // The location is sent as "lat,lng", for example 31.2,121.5. Only the content and msg
            // of the typed result are used, and the content is deserialized into MAddress below.
            IResult<MGEO> result = baiduRequest.GET<MGEO>("/geocoder/v2/?location=" + location.lat + "," + location.lng + "&output=json&ak="+ak);
            string jsonresult;
            if (result.content != null)
            {
                try
                {
                    jsonresult = result.content;
                    return JsonHelper.Deserialize<MAddress>(jsonresult);
                }
                catch (Exception e)
                {
                    PelraVio.SDK.SoftEnv.Logger.Error(e);
                    return null;
                }
            }
            else
            {
                PelraVio.SDK.SoftEnv.Logger.Info(result.msg);
                return null;
            }
        }
    }
}
