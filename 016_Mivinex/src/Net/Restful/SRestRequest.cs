/*
 * Wraps a RestSharp client bound to one base URL, together with a single pending request that the
 * Add methods fill and a verb method sends. Each verb sets the resource path and runs _Execute,
 * which deserializes the body as Result<T> and judges success by the HTTP status. Clear then
 * replaces the pending request, so parameters never carry over to the next call. The client, and
 * with it the cookie container, lives as long as the instance. GETLength sends a request of its
 * own, and Download uses HttpWebRequest and writes through a temporary file.
 */
using System;
using System.Collections.Generic;
using RestSharp;
using System.Net;
using System.Runtime.CompilerServices;
using Mivinex.Resources;
using Mivinex.Serializable;

namespace Mivinex.Net.Restful
{
    /// <summary>
    /// restSharp对于习惯.net的流程操作来说，太复杂，特地重新封装，在使用的时候，大部分都类似以下：
    /// SRestRequest (用来操作URL请求的)
    /// new SRestRequest("URL").AddXXXXX().AddXXXX().GETorPOSTorPUT<IResult<Token>>()
    /// </summary>
    public class SRestRequest
    {
        /// <summary>
        /// RestSharp的request
        /// </summary>
        public RestRequest _RestRequest;

        /// <summary>
        /// RestSharp的客户端
        /// </summary>
        private RestClient _RestClient;

        /// <summary>
        /// 新建一个SRestRequest
        /// </summary>
        /// <param name="url"></param>
        public SRestRequest(string url)
        {
            // The client stays bound to this base URL for the life of the object; each verb call
            // supplies only the resource path relative to it.
            this._RestClient = new RestClient(url);
            // Clear creates the first pending request, so the Add methods have something to fill
            // straight away.
            Clear();
        }

        /// <summary>
        /// 添加Header
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void AddHeader(string name, string value)
        {
            // Returns nothing, unlike the other Add methods, so it has to be called as a separate
            // statement rather than inside a chain.
            this._RestRequest.AddHeader(name, value);
        }

        /// <summary>
        /// 添加Json字符串
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public SRestRequest AddJsonString(string jsonString)
        {
            this._RestRequest.RequestFormat = DataFormat.Json;
            // The raw string is sent as the whole body under the JSON content type.
            this._RestRequest.AddParameter("application/json", jsonString, ParameterType.RequestBody);

            return this;
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="name"></param>
        /// <param name="arr"></param>
        /// <returns></returns>
        public SRestRequest AddArray(string name, Array arr)
        {
            // The array becomes one JSON string sent as a single GetOrPost parameter named name,
            // not as repeated parameters.
            this.AddParameter(name, JsonHelper.Serialize(arr));
            return this;
        }

        /// <summary>
        /// 添加字典
        /// </summary>
        /// <param name="dictionary">字典类</param>
        /// <returns></returns>
        public SRestRequest AddDictionary(Dictionary<string, object> dictionary)
        {
            foreach (KeyValuePair<string, object> item in dictionary)
            {
                // Each entry becomes its own GetOrPost parameter, with the value passed as it is;
                // an empty dictionary adds nothing.
                this._RestRequest.AddParameter(new Parameter(item.Key, item.Value, ParameterType.GetOrPost));
            }

            return this;
        }

        /// <summary>
        /// 添加URLSegment
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public SRestRequest AddUrlSegment(string name, string value)
        {
            // The value replaces the matching {name} placeholder in the resource path that a verb
            // method sets later, because RestSharp fills segments when the request is executed.
            this._RestRequest.AddParameter(name, value, ParameterType.UrlSegment);
            return this;
        }

        /// <summary>
        /// 添加文件
        /// </summary>
        /// <param name="name"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public SRestRequest AddFile(string name, string path)
        {
            // Attaches the file at path to the request as a multipart file part named name.
            this._RestRequest.AddFile(name, path);
            return this;
        }

        /// <summary>
        /// 添加对象
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public SRestRequest AddObject(object obj)
        {
            // RestSharp adds the object's public properties as separate parameters.
            this._RestRequest.AddObject(obj);
            return this;
        }

        /// <summary>
        /// 添加键值对参数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public SRestRequest AddParameter(string name, object value)
        {
            // With GetOrPost, RestSharp puts the value in the query string for a GET and in the
            // form body for POST or PUT.
            this._RestRequest.AddParameter(name, value, ParameterType.GetOrPost);
            return this;
        }

        /// <summary>
        /// 刷新请求
        /// </summary>
        public void Clear()
        {
            // A fresh request drops every header, parameter, file and body added so far; because
            // the verb methods call this after each send, a builder used twice needs its
            // parameters added again.
            this._RestRequest = new RestRequest()
            {
                RequestFormat = DataFormat.Json
            };
        }

        /// <summary>
        /// 发送delete请求
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IResult DELETE(string path)
        {
            // Each verb method stores the path as the resource and sends at once; the untyped
            // versions go through the same path with object as the data type.
            this._RestRequest.Resource = path;
            return this._Execute(Method.DELETE);
        }

        /// <summary>
        /// 发送delete请求
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path"></param>
        /// <returns></returns>
        public IResult<T> DELETE<T>(string path)
        {
            this._RestRequest.Resource = path;
            return this._Execute<T>(Method.DELETE);
        }
        /// <summary>
        /// 发送put请求
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IResult PUT(string path)
        {
            this._RestRequest.Resource = path;
            return this._Execute(Method.PUT);
        }

        /// <summary>
        /// 发送put请求
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path"></param>
        /// <returns></returns>
        public IResult<T> PUT<T>(string path)
        {
            this._RestRequest.Resource = path;
            return this._Execute<T>(Method.PUT);
        }

        /// <summary>
        /// 发送post请求
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IResult POST(string path)
        {
            this._RestRequest.Resource = path;
            return this._Execute(Method.POST);
        }

        /// <summary>
        /// 发送post请求
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path"></param>
        /// <returns></returns>
        public IResult<T> POST<T>(string path)
        {
            this._RestRequest.Resource = path;
            return this._Execute<T>(Method.POST);
        }

        /// <summary>
        /// 发送GET请求
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path"></param>
        /// <returns></returns>
        public IResult<T> GET<T>(string path)
        {
            this._RestRequest.Resource = path;
            return this._Execute<T>(Method.GET);
        }

        public IResult GET(string path)
        {
            this._RestRequest.Resource = path;
            return this._Execute(Method.GET);
        }

        /// <summary>
        /// Uses a fresh request, so headers and parameters added to this builder are not sent.
        /// Once the transfer completes, success is set whatever the HTTP status.
        /// </summary>
        public IResult<long> GETLength(string path)
        {
            // Uses a separate request, yet the builder's pending request is still discarded by the
            // Clear in finally.
            RestSharp.RestRequest r = new RestRequest();
            r.Resource = path;

            IResult<long> result = new Result<long>();
            try
            {
                IRestResponse response = this._RestClient.Execute(r);
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    return Result<long>.CreateFailedResult(string.Format("网络访问出错：{0}", response.ErrorMessage));
                }

                result.success = true;
                result.data = response.ContentLength;
                return result;
            }
            catch (Exception ex)
            {
                return Result<long>.CreateFailedResult("程序异常" + ex.Message.ToString());
            }
            finally
            {
                Clear();
            }
        }

        /// <summary>
        /// 返回有值的result
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="method"></param>
        /// <returns></returns>
        private IResult<T> _Execute<T>(Method method)
        {
            // The method is stored on the pending request just before sending; the Clear in
            // finally replaces that request whether the send succeeds, fails or throws.
            this._RestRequest.Method = method;
            try
            {
                IRestResponse response = this._RestClient.Execute(this._RestRequest);

                IResult<T> result;
                try
                {
                    // An empty or missing body fails at once, before any status check, so even a
                    // completed 200 with no body counts as a failure, with connect_error left
                    // false.
                    if (response.Content == null || response.Content.Length == 0)
                    {
                        result = Result<T>.CreateFailedResult(string.Format("网络访问出错：{0}", response.ErrorMessage));
                        // A response that never completed means the server could not be reached.
                        result.connect_error = response.ResponseStatus != ResponseStatus.Completed;
                        return result;
                    }
                    // The body is expected to be a JSON object shaped like Result<T>, and the raw
                    // text is kept in content.
                    result = JsonHelper.Deserialize<Result<T>>(response.Content);
                    result.content = response.Content;
                }
                catch (Exception ex)
                {
                    // A body that cannot be parsed, such as an HTML error page, becomes a failed
                    // result quoting the body and the parser message.
                    return Result<T>.CreateFailedResult(string.Format("程序异常：序列化错误字符串：'{0}'序列化时出错,错误信息：{1}", response.Content, ex.Message));
                }
                // On HTTP 200, success is forced to true whatever the body's own success field
                // said, and the parsed data is kept.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (result == null)
                    {
                        return Result<T>.CreateFailedResult(string.Format("网络访问出错,生成的result为空:{0}", response.StatusCode));
                    }
                    result.success = true;
                    result.content = response.Content;
                    return result;
                }
                // Any other status returns a new failed result, so parsed data is dropped; its
                // message is the status code if the body parsed to null, otherwise the body's msg,
                // or the status description when msg is empty, so a 400 whose msg is bad yields a
                // failure carrying bad.
                if (result == null)
                {
                    return Result<T>.CreateFailedResult(string.Format("{0}", response.StatusCode));
                }
                if (string.IsNullOrEmpty(result.msg))
                {
                    return Result<T>.CreateFailedResult(string.Format("{0}", response.StatusDescription));
                }
                return Result<T>.CreateFailedResult(string.Format("{0}", result.msg));
            }
            catch (Exception ex)
            {
                // Exceptions from the send itself end as a failed result with the program-error
                // prefix and do not propagate.
                return Result<T>.CreateFailedResult("程序异常" + ex.Message.ToString());
            }
            finally
            {
                Clear();
            }
        }

        /// <summary>
        /// 返回无值的result
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        private IResult _Execute(Method method)
        {
            // Runs the typed path with object as T, so the untyped verbs follow the same success
            // and failure rules.
            return this._Execute<object>(method);
        }

        /// <summary>
        /// The container lives on the client rather than the request, so cookies persist across
        /// sends and are not reset by Clear.
        /// </summary>
        public CookieContainer CookieContainer
        {
            get
            {
                return this._RestClient.CookieContainer;
            }
            set
            {
                this._RestClient.CookieContainer = value;
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="path">下载文件的文件名</param>
        /// <param name="savePath">下载下来后存储在本地的路径</param>
        /// <returns>返回是否下载成功</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Download(string path, string savePath)
        {
            // The Synchronized attribute locks on this instance, so two-argument downloads through
            // the same object run one at a time, while direct calls to the three-argument overload
            // take no lock.
            long l = 0;
            return Download(path, savePath, out l);
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="path">下载文件的文件名</param>
        /// <param name="savePath">下载下来后存储在本地的路径</param>
        /// <param name="contentLength">返回文件总长度</param>
        /// <returns>返回是否下载成功</returns>
        public bool Download(string path, string savePath, out long contentLength)
        {
            // contentLength stays 0 unless a response arrives, and HttpWebResponse reports -1 when
            // the server gives no length.
            contentLength = 0;
            try
            {
                Uri uri = null;
                // The path is resolved against the base URL by standard relative URI rules: a base
                // ending in api/ keeps the api segment for a path such as f.jpg, while a base
                // ending in api without the slash replaces that segment.
                if (Uri.TryCreate(this._RestClient.BaseUrl, path, out uri))
                {
                    // A plain HttpWebRequest is used, so headers, parameters and cookies set on
                    // this builder or its client are not sent.
                    HttpWebRequest hw = (HttpWebRequest)WebRequest.Create(uri);
                    hw.Method = "GET";
                    hw.ContentType = "application/x-www-form-urlencoded";

                    // GetResponse throws for error statuses such as 404, and the outer catch turns
                    // that into false.
                    using (var reponse = (HttpWebResponse)hw.GetResponse())
                    {
                        contentLength = reponse.ContentLength;
                        using (var stream = reponse.GetResponseStream())
                        {
                            try
                            {
                                System.IO.FileInfo fi = new System.IO.FileInfo(savePath);
                                if (!System.IO.Directory.Exists(fi.DirectoryName))
                                    System.IO.Directory.CreateDirectory(fi.DirectoryName);
                                string tempFile = savePath + ".temp";
                                // If a file already exists at savePath, it is kept and nothing is
                                // read from the stream, yet the method still returns true.
                                if (!System.IO.File.Exists(savePath))
                                {
                                    // Data goes first to savePath plus .temp and is copied to
                                    // savePath only after the whole stream has been read, so the
                                    // final name never holds a partial download.
                                    using (var fs = new System.IO.FileStream(tempFile, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                                    {
                                        byte[] bytes = new byte[4096];
                                        int size = bytes.Length;
                                        // The loop stops once Read returns 0; that last pass
                                        // writes zero bytes.
                                        while (size > 0)
                                        {
                                            size = stream.Read(bytes, 0, bytes.Length);
                                            fs.Write(bytes, 0, size);
                                        }
                                    }
                                    System.IO.File.Copy(tempFile, savePath);
                                    System.IO.File.Delete(tempFile);
                                }
                            }
                            catch (Exception)
                            {
                                return false;
                            }
                        }

                    }

                    // True means a file exists at savePath, either newly written or already
                    // present.
                    return true;
                }
                // False here means the URI could not be formed; every exception also maps to
                // false, so callers get no error detail.
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
