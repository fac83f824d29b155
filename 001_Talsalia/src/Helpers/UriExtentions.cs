/*
 * Parses a URI's query string into a dictionary of unescaped names and values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talsalia.Helpers
{
    public static class UriExtentions
    {
        public static Dictionary<string, string> QueryStringParameters(this Uri uri)
        {
            // Uri.Query starts with "?", which the Substring skips, and an empty query yields an
            // empty dictionary. Pieces without exactly one "=" are dropped, and a repeated name
            // makes ToDictionary throw. Example: "?a=1&b=x%20y" gives a→"1" and b→"x y".
            var parameters = uri.Query.Substring(uri.Query.IndexOf('?') + 1).Split('&').Select(o => o.Split('=')).Where(items => items.Count() == 2).ToDictionary(pair => Uri.UnescapeDataString(pair[0]), pair => Uri.UnescapeDataString(pair[1]));

            return parameters;
        }
    }
}
