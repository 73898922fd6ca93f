/*
 * The network layer for the pages, built on one shared HttpClient. Each request has a Task form
 * that returns the response text, and an AsyncMsg form that reports through the Completion or
 * Cancel events. LoadTry and LoadTryTwo turn that text into typed lists or a JObject. They do not
 * throw; they record failures in Settings.Log through SetLog and return empty results.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace com.norvirex.mall.Helpers
{
    /// <summary>
    /// 异步请求的结果：Completion 带回应答的文本，Cancel 带回失败的原因。
    /// </summary>
    public class AsyncMsg
    {
        /// <summary>
        /// obj carries the response text or the error message; ee is empty on success.
        /// </summary>
        public delegate void AsyncMsgEventHandler(object obj, string ee);

        public event AsyncMsgEventHandler Completion;
        public event AsyncMsgEventHandler Cancel;

        public void OnCompletion(object obj, string ee)
        {
            Completion?.Invoke(obj, ee);
        }

        public void OnCancel(object obj, string ee)
        {
            Cancel?.Invoke(obj, ee);
        }
    }

    /// <summary>
    /// HTTP requests to the mall's server and the JSON helpers that read its answers.
    /// </summary>
    public static class NetHelper
    {
        /// <summary>
        /// 分类数据已读取的标记
        /// </summary>
        public static string s = string.Empty;

        /// <summary>
        /// The platform may supply the phone's HTTP stack (a HttpMessageHandler through DependencyService).
        /// </summary>
        static readonly HttpClient client = new HttpClient(Xamarin.Forms.DependencyService.Get<HttpMessageHandler>() ?? new HttpClientHandler())
        {
            Timeout = TimeSpan.FromSeconds(30)
        };

        /// <summary>
        /// Throws on a non-success status, a network error or the 30 second timeout; the AsyncMsg
        /// overload turns those into Cancel.
        /// </summary>
        public static async Task<string> GetStringByUrl(string url)
        {
            return await client.GetStringAsync(url);
        }

        /// <summary>
        /// The request has already started before Send is entered; Send only decides how its result
        /// is reported.
        /// </summary>
        public static void GetStringByUrl(string url, AsyncMsg msg)
        {
            Send(GetStringByUrl(url), msg);
        }

        /// <summary>
        /// 以表单提交，data 为 "a=1&amp;b=2" 形式
        /// </summary>
        public static Task<string> Post_FormData(string url, string data)
        {
            // data is sent exactly as given, with no encoding added; null sends an empty body.
            return Post(url, new StringContent(data ?? string.Empty, Encoding.UTF8, "application/x-www-form-urlencoded"));
        }

        public static void Post_FormData(string url, string data, AsyncMsg msg)
        {
            Send(Post_FormData(url, data), msg);
        }

        /// <summary>
        /// 以JSON提交
        /// </summary>
        public static Task<string> PostData(string url, string json)
        {
            return Post(url, new StringContent(json ?? string.Empty, Encoding.UTF8, "application/json"));
        }

        public static void Post_Data(string url, string json, AsyncMsg msg)
        {
            Send(PostData(url, json), msg);
        }

        /// <summary>
        /// 微信统一下单：以XML提交，返回XML
        /// </summary>
        public static Task<string> Unifiedorder(string xml, string url)
        {
            return Post(url, new StringContent(xml ?? string.Empty, Encoding.UTF8, "text/xml"));
        }

        static async Task<string> Post(string url, HttpContent content)
        {
            var response = await client.PostAsync(url, content);
            // A non-2xx status throws HttpRequestException, so the Task fails instead of returning
            // the error page's text.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// As an async void method it cannot be awaited, so callers learn the outcome only through
        /// the AsyncMsg events.
        /// </summary>
        static async void Send(Task<string> request, AsyncMsg msg)
        {
            string result;
            // The answer comes after the caller's own work, however fast the server is.
            await Task.Yield();
            try
            {
                result = await request;
            }
            catch (Exception ex)
            {
                SetLog("* 获取数据失败 GetStringByUrl", "," + ex.Message);
                // The message is passed as both arguments, so Cancel handlers can read it from obj
                // or ee.
                msg.OnCancel(ex.Message, ex.Message);
                return;
            }
            try
            {
                // A Completion handler that throws is only logged; Cancel is not raised for it.
                msg.OnCompletion(result, string.Empty);
            }
            catch (Exception ex)
            {
                SetLog("* 处理数据失败 Completion", "," + ex.Message);
            }
        }

        /// <summary>
        /// 取出JSON中 key 对应的数组；读不出时为空列表
        /// </summary>
        public static List<T> LoadTry<T>(this object json, string key)
        {
            try
            {
                // Because json.ToString() is used, any object can be passed. A missing key or a
                // non-array value gives the empty list with no log entry, while text that is not a
                // JSON object, or a null json, is logged.
                var token = JObject.Parse(json.ToString())[key];
                if (token != null && token.Type == JTokenType.Array)
                {
                    return token.ToObject<List<T>>();
                }
            }
            catch (Exception ex)
            {
                SetLog("* 解析数据失败 LoadTry", "," + ex.Message);
            }
            return new List<T>();
        }

        /// <summary>
        /// 解析JSON对象；读不出时为空对象
        /// </summary>
        public static JObject LoadTryTwo(this string json)
        {
            try
            {
                return JObject.Parse(json);
            }
            catch (Exception ex)
            {
                SetLog("* 解析数据失败 LoadTryTwo", "," + ex.Message);
                return new JObject();
            }
        }

        public static void SetLog(string title, string message)
        {
            // Each entry is put in front of the old log, so the log reads newest first and grows
            // with every call.
            Settings.Log = "log" + DateTime.Now.ToString(">>>[yyyy-MM-dd HH:mm:ss]") + title + message + "\r\n\r\n" + Settings.Log;
        }
    }
}
