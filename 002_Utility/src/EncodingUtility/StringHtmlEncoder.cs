using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Text.Encodings.Web;

namespace Utility.EncodingUtility
{
    /// <summary>
    /// Recursively HTML-encodes strings in a model while leaving leading phone numbers as written.
    /// Strings, arrays, dictionaries, anonymous types and List&lt;anonymous&gt; produce new
    /// objects, while other lists and classes are changed in place.
    /// </summary>
    public class StringHtmlEncoder : IStringHtmlEncoder
    {
        private const string Type_Anonymous = @"AnonymousType";
        /// <summary>
        /// A whole value that is a phone number: a leading '+' then digits, spaces, dashes,
        /// parentheses or '+'.
        /// </summary>
        private const string Pattern_PhoneNumber = @"^\+(?=\d)[\d\s\-\(\)\+]+$";
        /// <summary>
        /// The first alternative takes a leading phone number and the second takes the rest of the
        /// text, so "+1 555 x&lt;b&gt;" splits into "+1 555 " and "x&lt;b&gt;".
        /// </summary>
        private const string Pattern_PhoneNumberFollowedByValue = @"^(\+(?=\d)[\d\s\-\(\)\+]+)|(.*)";

        public object EncodeModel(object model)
        {
            if (model == null)
            {
                return null;
            }

            var runTimeType = model.GetType();
            // Strings are checked before IsClass, so they are encoded rather than traversed as
            // objects.
            if (model is string)
            {
                return EncodeString(model as string);
            }

            if (runTimeType.IsPrimitive || runTimeType.IsEnum)
            {
                return model;
            }

            var strArray = model as string[];
            if (strArray != null)
            {
                return strArray
                    .Select(EncodeString)
                    .ToArray();
            }

            var dictionary = model as IDictionary;
            if (dictionary != null)
            {
                return EncodeDictionaryModel(dictionary);
            }

            // Anonymous types have read-only properties, so they are rebuilt as ExpandoObject
            // values and the original type is not kept.
            if (runTimeType.Name.Contains(Type_Anonymous))
            {
                return EncodeAnonymousModel(model, runTimeType);
            }

            var list = model as IList;
            if (list != null && runTimeType.IsGenericType && runTimeType.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (list == null || list.Count == 0)
                {
                    return list;
                }

                // Lists of anonymous objects become List<object> because their elements are
                // replaced with ExpandoObject values.
                if (runTimeType.GetGenericArguments()[0].ToString().Contains(Type_Anonymous))
                {
                    var newList = new List<object>();
                    for (var i = 0; i < list.Count; i++)
                    {
                        newList.Add(EncodeModel(list[i]));
                    }
                    return newList;
                }
                else
                {
                    return EncodeListModel(list);
                }
            }

            var enumerable = model as IEnumerable;
            // A runtime type can never equal the interface IEnumerable<string>, so sequences of
            // strings other than string[] and List<T> fall through to property traversal.
            if (enumerable != null
                && runTimeType == typeof(IEnumerable<string>)
                && model != null)
            {
                return (enumerable as IEnumerable<string>).Select(EncodeString);
            }

            if (runTimeType.IsClass)
            {
                TraverseModelAndEncodeStringProperties(model, runTimeType);
                return model;
            }

            return model;
        }

        private object EncodeAnonymousModel(object model, Type modelType)
        {
            // The result is a dynamic object with the same property names, each value encoded.
            IDictionary<string, object> expando = new ExpandoObject();

            foreach (var prop in modelType.GetProperties())
            {
                expando.Add(prop.Name, EncodeModel(prop.GetValue(model)));
            }
            return expando;
        }

        private void TraverseModelAndEncodeStringProperties(object model, Type modelType)
        {
            // Only writable public properties are replaced, so read-only properties are never
            // encoded.
            foreach (var prop in modelType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (prop.CanWrite
                    && prop.SetMethod != null
                    && !prop.PropertyType.IsPrimitive
                    && !prop.PropertyType.IsEnum)
                {
                    prop.SetValue(model, EncodeModel(prop.GetValue(model)));
                }
            }
        }

        /// <summary>
        /// Mutates the caller's list, so a read-only or fixed-type list throws here, and
        /// HtmlEncodeModel catches that.
        /// </summary>
        private IList EncodeListModel(IList list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i] = EncodeModel(list[i]);
            }
            return list;
        }

        private IDictionary EncodeDictionaryModel(IDictionary dictionary)
        {
            if (dictionary == null || dictionary.Count == 0)
            {
                return dictionary;
            }

            // Needs a parameterless constructor on the dictionary type, so any comparer passed to
            // the original is not carried over. Keys are not encoded.
            IDictionary newDictionary = Activator.CreateInstance(dictionary.GetType()) as IDictionary;
            foreach (DictionaryEntry pair in dictionary)
            {
                newDictionary.Add(pair.Key, EncodeModel(pair.Value));
            }
            return newDictionary;
        }

        private string EncodeString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            // The match pattern also matches any text through its ".*" branch, so this check is
            // true for every non-blank string and Encode is not reached from here.
            if (!IsCandidateForPartialEncoding(value))
            {
                return Encode(value);
            }

            return GetPartialEncodedString(value);
        }

        private bool IsCandidateForPartialEncoding(string value)
        {
            if (Regex.Matches(value, Pattern_PhoneNumberFollowedByValue).Count > 0)
            {
                return true;
            }

            return false;
        }

        private String GetPartialEncodedString(String value)
        {
            foreach (Match match in Regex.Matches(value, Pattern_PhoneNumberFollowedByValue))
            {
                // Empty matches produced by ".*" at the end of the input are skipped.
                if (!string.IsNullOrWhiteSpace(match.Value)
                    && !IsAPhoneNumber(match.Value))
                {
                    // Replace changes every occurrence of the matched text in the whole string,
                    // not just this match.
                    value = value.Replace(match.Value, Encode(match.Value));
                }
            }
            return value;
        }

        private bool IsAPhoneNumber(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            if (Regex.IsMatch(value, Pattern_PhoneNumber))
            {
                return true;
            }

            return false;
        }

        private string Encode(string value)
        {
            // HtmlEncoder.Default also escapes non-ASCII characters and characters such as '+' and
            // quotes.
            return HtmlEncoder.Default.Encode(value);
        }
    }
}
