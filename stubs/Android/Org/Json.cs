// Stand-in for the Android host: org.json as the Droid code uses it.
using System;
using System.Text.Json.Nodes;

namespace Org.Json
{
    public class JSONException : Java.Lang.Exception
    {
        public JSONException(string message)
            : base(message)
        {
        }
    }

    /// <summary>A JSON object (org.json.JSONObject): GetString throws JSONException for a missing name, as on Android.</summary>
    public class JSONObject : Java.Lang.Object
    {
        readonly JsonObject node;

        public JSONObject()
        {
            node = new JsonObject();
        }

        public JSONObject(string json)
        {
            try
            {
                node = JsonNode.Parse(json) as JsonObject;
            }
            catch (System.Text.Json.JsonException e)
            {
                throw new JSONException(e.Message);
            }
            if (node == null)
            {
                throw new JSONException("Value " + json + " cannot be converted to JSONObject");
            }
        }

        public bool Has(string name)
        {
            return node.ContainsKey(name);
        }

        public string GetString(string name)
        {
            // A JSON null throws here, and so does OptString on it; Android keeps JSONObject.NULL
            // for it, so GetString and OptString give "null".
            if (!node.TryGetPropertyValue(name, out var value) || value == null)
            {
                throw new JSONException("No value for " + name);
            }
            return value is JsonValue v && v.TryGetValue<string>(out var text) ? text : value.ToJsonString();
        }

        public string OptString(string name)
        {
            return Has(name) ? GetString(name) : "";
        }

        public JSONObject Put(string name, string value)
        {
            node[name] = value;
            return this;
        }

        public JSONObject Put(string name, int value)
        {
            node[name] = value;
            return this;
        }

        public override string ToString()
        {
            return node.ToJsonString();
        }
    }
}
