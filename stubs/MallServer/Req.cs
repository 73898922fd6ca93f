// The mall server's stand-in: a request's fields (query and form) and the JSON replies.
using System.Globalization;
using Microsoft.AspNetCore.WebUtilities;

namespace MallServer
{
    /// <summary>Request fields (query string and form body together, names case-insensitive) and reply helpers.</summary>
    public static class Req
    {
        public static async Task LoadFormAsync(HttpContext context)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> kv in context.Request.Query)
            {
                values[kv.Key] = kv.Value.ToString();
            }
            string body = "";
            if (!HttpMethods.IsGet(context.Request.Method))
            {
                using (StreamReader reader = new StreamReader(context.Request.Body))
                {
                    body = await reader.ReadToEndAsync();
                }
                string trimmed = body.TrimStart();
                if (trimmed.Length > 0 && trimmed[0] != '{' && trimmed[0] != '[' && trimmed[0] != '<')
                {
                    foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> kv in QueryHelpers.ParseQuery(body.StartsWith("?") ? body : "?" + body))
                    {
                        values[kv.Key] = kv.Value.ToString();
                    }
                }
            }
            context.Items["values"] = values;
            context.Items["body"] = body;
        }

        public static string Get(this HttpContext context, string name, string fallback = "")
        {
            Dictionary<string, string> values = (Dictionary<string, string>)context.Items["values"];
            string value;
            if (values != null && values.TryGetValue(name, out value) && value != null)
            {
                return value.Trim();
            }
            return fallback;
        }

        public static string Body(this HttpContext context)
        {
            return (string)context.Items["body"] ?? "";
        }

        public static int GetInt(this HttpContext context, string name, int fallback)
        {
            int value;
            return int.TryParse(context.Get(name), out value) ? value : fallback;
        }

        public static decimal GetDecimal(this HttpContext context, string name, decimal fallback)
        {
            decimal value;
            return decimal.TryParse(context.Get(name), NumberStyles.Any, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        public static bool GetBool(this HttpContext context, string name, bool fallback)
        {
            string v = context.Get(name);
            if (v == "1")
            {
                return true;
            }
            if (v == "0")
            {
                return false;
            }
            bool value;
            return bool.TryParse(v, out value) ? value : fallback;
        }

        /// <summary>The absolute address of a seeded image name, on this server.</summary>
        public static string Image(this HttpContext context, string name)
        {
            if (string.IsNullOrEmpty(name) || name.StartsWith("http"))
            {
                return name ?? "";
            }
            return context.Request.Scheme + "://" + context.Request.Host + "/images/" + name;
        }

        public static IResult Json(object value)
        {
            return Results.Json(value, Server.JsonOptions);
        }

        /// <summary>Rows skip/take for 1-based pages; a page past the end is empty.</summary>
        public static List<T> Page<T>(IEnumerable<T> items, int pageIndex, int pageCount)
        {
            if (pageIndex < 1)
            {
                pageIndex = 1;
            }
            if (pageCount < 1)
            {
                pageCount = 10;
            }
            return items.Skip((pageIndex - 1) * pageCount).Take(pageCount).ToList();
        }

        public static string Money(decimal value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
