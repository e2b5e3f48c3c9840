/*
 * Turns an object's properties into name=value pairs and appends them to a URL as a query string;
 * GMApiRequest.AddQueryParameters uses it for this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caltevia.Manager.Mobile.Extensions;

namespace Caltevia.Manager.Mobile.ServerIntegration.RestClient
{
    class Parameter
    {
        public string Name { get; }
        public string Value { get; }

        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    class Parameters
    {
        /// <summary>
        /// Keeps insertion order, and the same name may appear more than once.
        /// </summary>
        List<Parameter> Params { get; set; } = new List<Parameter>();

        public Parameters()
        {
        }

        public Parameters(object parameters)
        {
            Add(parameters);
        }

        public void Add(string name, string value)
        {
            Params.Add(new Parameter(name, value));
        }

        public void Add(object parameters)
        {
            if (parameters == null)
            {
                return;
            }

            // The object is turned into name/value pairs by the ToDictionary extension.
            var dict = parameters.ToDictionary();

            dict.ForEach(param =>
            {
                // Collections other than strings expand to one pair per element, so { ids = new[]
                // { 1, 2 } } gives ids=1&ids=2. A null value or element gives an empty value, as
                // in name=.
                if (param.Value is System.Collections.IEnumerable && !(param.Value is string))
                {
                    foreach (var item in param.Value as System.Collections.IEnumerable)
                    {
                        Add(param.Key, item?.ToString());
                    }
                }
                else
                {
                    Add(param.Key, param.Value?.ToString());
                }
            });
        }
        public string AsString()
        {
            var strParams = Params.Select(x => x.Name + "=" + x.Value);
            return string.Join("&", strParams);
        }

        public string AppendToUrl(string url)
        {
            var paramString = this.AsString();

            // With no pairs the URL comes back unchanged, even when it is null.
            if (string.IsNullOrEmpty(paramString))
            {
                return url;
            }

            url = url ?? "";
            string newUrl = null;

            // An existing query string is extended with '&': a?x=1 plus y=2 gives a?x=1&y=2.
            if (url.Contains("?"))
            {
                newUrl = url + "&" + paramString;
            }
            else
            {
                newUrl = url + "?" + paramString;
            }

            return newUrl;
        }
    }
}
