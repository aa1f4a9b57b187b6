/*
 * Converts, via JavaScriptSerializer, between flat key/value lists whose keys use dots for nesting
 * and nested JSON objects. BuildJsonFromNVC builds nested dictionaries from dotted keys before
 * serializing. BuildNVCFromJson deserializes and flattens through TraverseDictionary, so for
 * objects holding only strings the two undo each other.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Script.Serialization;

namespace SolsaRa
{
    public class Json
    {
        /// <summary>
        /// Example: "order.amount"="5" and "order.currency"="KWD" become
        /// {"order":{"amount":"5","currency":"KWD"}}; every value stays a JSON string.
        /// </summary>
        public static string BuildJsonFromNVC(NameValueCollection nvc)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            foreach (string key in nvc)
            {
                string[] keyParts = key.Split('.');
                int keyPartsLength = keyParts.Length;
                Dictionary<string, object> _dict = dict;
                for (int i = 0; i < keyPartsLength; i++)
                {
                    string keyPart = keyParts[i];
                    if (i != keyPartsLength - 1)
                    {
                        // Each intermediate level is created once and shared, so keys with a
                        // common prefix land in the same object.
                        if (!_dict.ContainsKey(keyPart)) _dict.Add(keyPart, new Dictionary<string, object>());
                        _dict = (Dictionary<string, object>)_dict[keyPart];
                    }
                    else
                    {
                        // Add throws on a repeated leaf name; a key holding several values
                        // contributes them as one comma-joined string.
                        _dict.Add(keyPart, nvc[key]);
                    }
                }
            }
            JavaScriptSerializer js = new JavaScriptSerializer();
            return js.Serialize(dict);
        }

        public static NameValueCollection BuildNVCFromJson(String json)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            Dictionary<String, Object> dict = js.Deserialize<Dictionary<String, Object>>(json);
            return TraverseDictionary("", dict);
        }

        private static NameValueCollection TraverseDictionary(string path, Dictionary<string, object> dict)
        {
            NameValueCollection nvc = new NameValueCollection();
            foreach (KeyValuePair<string, object> entry in dict)
            {
                if (entry.Value is Dictionary<string, object>)
                {
                    // Nested objects recurse with the key and a dot appended, e.g. {"a":{"b":1}}
                    // yields "a.b"="1"; the child list is merged into this one.
                    nvc.Add(TraverseDictionary(path + entry.Key + ".", (Dictionary<string, object>)entry.Value));
                }
                else
                {
                    nvc.Add(path + entry.Key, entry.Value?.ToString());
                }
            }
            return nvc;
        }
    }
}
