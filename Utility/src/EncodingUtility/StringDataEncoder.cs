/*
 * Wraps the injected model encoder so that a failure is logged with the model's type and the model
 * is handed back instead of an exception, and decodes query parameter strings.
 */
using System;
using System.Net;
using log4net;
using System.Reflection;

namespace Utility.EncodingUtility
{
    public class StringDataEncoder : IStringDataEncoder
    {
        /// <summary>
        /// One static logger named after the declaring type.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IStringHtmlEncoder stringHtmlEncoder;

        public StringDataEncoder(IStringHtmlEncoder _stringHtmlEncoder)
        {
            stringHtmlEncoder = _stringHtmlEncoder;
        }

        public object HtmlEncodeModel(object model)
        {
            try
            {
                return stringHtmlEncoder.EncodeModel(model);
            }
            catch (Exception e)
            {
                Logger.Error($"Model encoding failed, Model Type:{model.GetType()}", e);
                // The returned model may already be partly encoded, because StringHtmlEncoder
                // changes lists and classes in place before a fixed-type list throws.
                return model;
            }
        }

        public string DecodeQueryParamString(string value)
        {
            // Null, empty and whitespace values pass through untouched. Percent-escapes are undone
            // before HTML entities, so "%26amp%3B" becomes "&amp;" and then "&".
            return !string.IsNullOrWhiteSpace(value)
                ? WebUtility.HtmlDecode(Uri.UnescapeDataString(value))
                : value;
        }
    }
}
