/*
 * Base class for entities stored locally and mirrored to a REST resource. Its status properties
 * map string fields of IResourceEntity to enums, and its ID helpers read and write through
 * IDBEntity, so a subclass that does not implement both interfaces gets an InvalidCastException.
 * Properties carrying a ColumnAttribute, except columns whose name starts with "__", are found by
 * reflection. They drive JSON output, JSON input and the filling of placeholders in the type's
 * ResourceAttribute path. The remote methods build that path, add the id segment and a JSON body
 * where needed, and send the request through the given SRestRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq.Mapping;
using Mivinex.Resources;
using PelraVio.SDK.RemoteModels;
using System.Reflection;
using Mivinex.Net.Restful;
using PelraVio.SDK;
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;

namespace PelraVio.Shop.DB
{
    public abstract class ResourceEntity
    {
        public DataStatus _DataStatus
        {
            get
            {
                // A null or empty stored status reads as Invalid instead of reaching Enum.Parse,
                // which throws on any non-empty text that is not a DataStatus name.
                if (string.IsNullOrEmpty(((IResourceEntity)this).DataStatus))
                {
                    return DataStatus.Invalid;
                }
                return (DataStatus)Enum.Parse(typeof(DataStatus), ((IResourceEntity)this).DataStatus);
            }
            set
            {

                ((IResourceEntity)this).DataStatus = value.ToString();
            }
        }

        public SyncStatus _SyncStatus
        {
            get
            {
                // A null or empty sync status reads as NotExist; other text goes to Enum.Parse and
                // throws if it is not a SyncStatus name.
                if (string.IsNullOrEmpty(((IResourceEntity)this).SyncStatus))
                {
                    return SyncStatus.NotExist;
                }
                return (SyncStatus)Enum.Parse(typeof(SyncStatus), ((IResourceEntity)this).SyncStatus);
            }
            set
            {

                ((IResourceEntity)this).SyncStatus = value.ToString();
            }
        }

        public void SetEntityID(string _id)
        {
            var oid = this.GetID();
            // When both IDs are null the error is logged as fatal before it is thrown.
            if (_id == null && oid == null)
            {
                var ex = new Exception("ID不能都为空");
                SoftEnv.Logger.Fatal("严重错误：", ex);
                throw ex;
            }
            if (_id == oid)
            {
                return;
            }
            // A non-null argument replaces an existing different ID.
            if ((_id != null) && (oid != null))
            {
                ((IDBEntity)this).ID = _id;
                return;
            }
            // Here the current ID is null, so a non-null argument sets it; a null argument with an
            // existing ID leaves that ID unchanged.
            if (_id != null)
            {
                ((IDBEntity)this).ID = _id;
            }
        }

        public virtual IResult<BaseRemoteModel> RemoteDelete(SRestRequest request)
        {
            string path = this.GetResourcePath() + "/{id}";
            SoftEnv.Logger.Debug(string.Format("开始远程删除,路径：{0}",path));
            // The {id} segment comes from the current ID, so the ID must be set before deleting.
            request.AddUrlSegment("id", this.GetID());
            return request.DELETE<BaseRemoteModel>(path);
        }

        public virtual IResult<BaseRemoteModel> RemoteUpdate(SRestRequest request)
        {
            string path = this.GetResourcePath() + "/{id}";

            SoftEnv.Logger.Debug(string.Format("开始远程更新,路径：{0}",path));
            // The body holds the column values from ToJsonString, keyed by column name.
            request.AddJsonString(this.ToJsonString());

            request.AddUrlSegment("id", this.GetID());
            return request.PUT<BaseRemoteModel>(path);
        }

        public virtual IResult<BaseRemoteModel> RemoteInsert(SRestRequest request)
        {
            string path = this.GetResourcePath();
            SoftEnv.Logger.Debug(string.Format("开始远程插入,路径：{0}",path));
            request.AddJsonString(this.ToJsonString());
            return request.POST<BaseRemoteModel>(path);
        }

        public virtual string GetID()
        {
            return ((IDBEntity)this).ID;
        }

        public virtual string GetResourcePath()
        {
            Dictionary<System.Reflection.PropertyInfo, ColumnAttribute> propArr = getPropArr();
            // Single requires exactly one ResourceAttribute on the type, inherited ones included;
            // none or several throw.
            ResourceAttribute attrResource = (ResourceAttribute)GetType().GetCustomAttributes(typeof(ResourceAttribute), true).Single();
            pathRegex.Matches(attrResource.Path);
            // Each {name} is matched against column names, not property names. For example, the
            // path "shops/{shopId}/items" with column shopId holding 7 gives "shops/7/items". A
            // missing column or a null value throws.
            string routePath = pathRegex.Replace(attrResource.Path, m =>
            {
                string pname = m.Groups[1].Value;
                return propArr.Where(p => p.Value.Name == pname).Select(p => p.Key.GetValue(this,null).ToString()).Single();
            });
            return routePath;
        }

        public string ToJsonString()
        {
            JavaScriptSerializer s = new JavaScriptSerializer();
            return s.Serialize(this.ToDictionary());
        }

        public Dictionary<string, object> ToDictionary()
        {
            Dictionary<PropertyInfo, ColumnAttribute> propArr = getPropArr();
            Dictionary<string, object> d = new Dictionary<string, object>();
            object valObj;
            foreach (KeyValuePair<PropertyInfo, ColumnAttribute> item in propArr)
            {
                valObj = item.Key.GetValue(this,null);
                // Null values and values whose ToString is empty are left out, so empty strings
                // are never sent.
                if (valObj != null && valObj.ToString() != "")
                {
                    d.Add(item.Value.Name, valObj);
                }
            }
            return d;
        }

        public void FromJsonString(string jsonStr)
        {
            JavaScriptSerializer s = new JavaScriptSerializer();
            object valObj = s.DeserializeObject(jsonStr);
            // JSON that is not an object gives a null dictionary, so no property is set; keys
            // absent from the JSON leave their properties unchanged.
            IDictionary<string, object> jsonDict = valObj as IDictionary<string, object>;
            object jsonVal;
            Dictionary<PropertyInfo, ColumnAttribute> propArr = getPropArr();
            foreach (KeyValuePair<PropertyInfo, ColumnAttribute> item in propArr)
            {
                if (jsonDict != null && jsonDict.TryGetValue(item.Value.Name, out jsonVal))
                {
                    // ConvertToType turns the deserialized value into the property's declared type
                    // before it is assigned.
                    item.Key.SetValue(this, s.ConvertToType(jsonVal, item.Key.PropertyType), null);
                }
            }
        }

        private Dictionary<PropertyInfo, ColumnAttribute> getPropArr()
        {
            Dictionary<PropertyInfo, ColumnAttribute> pDic = new Dictionary<PropertyInfo, ColumnAttribute>();
            ColumnAttribute attrColumn;
            foreach (var property in this.GetType().GetProperties())
            {
                attrColumn = (ColumnAttribute)property.GetCustomAttributes(typeof(ColumnAttribute), false).SingleOrDefault();
                // Columns named with a leading "__" are excluded from serialization,
                // deserialization and path filling alike.
                if (attrColumn != null && !attrColumn.Name.StartsWith("__"))
                {
                    pDic.Add(property, attrColumn);
                }
            }
            return pDic;
        }

        /// <summary>
        /// Captures the word-character name inside each brace pair as group 1.
        /// </summary>
        private static Regex pathRegex = new Regex(@"\{(\w+)\}");
    }
}
