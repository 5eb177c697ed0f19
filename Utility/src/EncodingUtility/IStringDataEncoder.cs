/*
 * Declares HTML encoding of a model and decoding of a query parameter string.
 */
namespace Utility.EncodingUtility
{
    public interface IStringDataEncoder
    {
        object HtmlEncodeModel(object model);
        string DecodeQueryParamString(string value);
    }
}
