/*
 * Sends this customer's fields to its remote resource, by POST for an insert and by PUT to the
 * resource path plus its id for an update. Each may attach the file at FilePath under the form
 * name "file".
 */
using System;
using System.Drawing;
using System.Data.Linq;
using PelraVio.SDK;
using PelraVio.SDK.RemoteModels;
using System.IO;

namespace PelraVio.Shop.DB
{
    public partial class DbCustomer
    {
        public override Mivinex.Resources.IResult<BaseRemoteModel> RemoteInsert(Mivinex.Net.Restful.SRestRequest request)
        {
            request.AddDictionary(ToDictionary());
            // The insert checks only for null, not whether the file exists or its size.
            if (FilePath != null)
            {
                request.AddFile("file", FilePath);
            }
            return request.POST<PelraVio.SDK.RemoteModels.BaseRemoteModel>(GetResourcePath());
        }

        public override Mivinex.Resources.IResult<BaseRemoteModel> RemoteUpdate(Mivinex.Net.Restful.SRestRequest request)
        {
            // The {id} placeholder is filled by the AddUrlSegment call before the PUT.
            string path = GetResourcePath() + "/{id}";
            SoftEnv.Logger.Debug(string.Format("开始远程更新,路径：{0}", path));
            request.AddDictionary(ToDictionary());
            if (FilePath != null && File.Exists(FilePath))
            {
                // If the file cannot be loaded as an image, the update still goes out, without a
                // file.
                try
                {
                    using (Image tmpImg = Image.FromFile(FilePath))
                    {
                        // A 480-pixel-wide image is not attached; one 512 or wider is.
                        if (tmpImg.Width >= 512)
                        {
                            //宽度达到512像素才上传 不压图
                            request.AddFile("file", FilePath);
                        }
                    }
                }
                catch (Exception)
                {

                }
            }

            request.AddUrlSegment("id", GetID());
            return request.PUT<PelraVio.SDK.RemoteModels.BaseRemoteModel>(path);
        }

    }
}
