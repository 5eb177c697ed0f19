/*
 * Declares the model encoding that StringHtmlEncoder performs on strings within objects.
 */
namespace Utility.EncodingUtility
{
    public interface IStringHtmlEncoder
    {
        object EncodeModel(object model);
    }
}
