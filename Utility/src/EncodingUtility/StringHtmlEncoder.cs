using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Text.Encodings.Web;

namespace Utility.EncodingUtility
{
    /// <summary>
    /// Recursively HTML-encodes strings in a model while leaving leading phone numbers as written.
    /// Strings, string arrays and other string sequences, dictionaries, anonymous types and lists or
    /// arrays of anonymous types produce new objects, while other lists, arrays and classes are
    /// changed in place. Each class is traversed once, however often the model reaches it.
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
        /// <summary>
        /// The classes that this thread's current EncodeModel call has traversed, known by reference,
        /// so a back reference or a class reached twice is traversed once.
        /// </summary>
        [ThreadStatic]
        private static ObjectIDGenerator traversedModels;

        public object EncodeModel(object model)
        {
            if (model == null)
            {
                return null;
            }

            if (traversedModels == null)
            {
                traversedModels = new ObjectIDGenerator();
                try
                {
                    return EncodeModel(model);
                }
                finally
                {
                    traversedModels = null;
                }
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
            // values and the original type is not kept. Arrays of them, whose names hold the same
            // word, are encoded as lists below.
            if (runTimeType.Name.Contains(Type_Anonymous) && !runTimeType.IsArray)
            {
                return EncodeAnonymousModel(model, runTimeType);
            }

            var list = model as IList;
            // Arrays and every list that can be written to, List<T>, Collection<T> and their
            // subclasses among them, are encoded item by item.
            if (list != null && !list.IsReadOnly)
            {
                if (list == null || list.Count == 0)
                {
                    return list;
                }

                // Lists and arrays of anonymous objects become List<object> because their elements
                // are replaced with ExpandoObject values.
                if ((runTimeType.GetElementType() ?? runTimeType.GetGenericArguments().FirstOrDefault())?.ToString().Contains(Type_Anonymous) == true)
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
            // Other sequences of strings, such as sets and LINQ queries, become new sequences: of
            // their own type where it can be built from one, as a set can.
            if (enumerable != null
                && enumerable is IEnumerable<string>
                && model != null)
            {
                var encodedStrings = (enumerable as IEnumerable<string>).Select(EncodeString).ToList();
                return runTimeType.GetConstructor(new[] { typeof(IEnumerable<string>) }) != null
                    ? Activator.CreateInstance(runTimeType, encodedStrings)
                    : encodedStrings;
            }

            if (runTimeType.IsClass)
            {
                traversedModels.GetId(model, out bool firstTime);
                if (firstTime)
                {
                    TraverseModelAndEncodeStringProperties(model, runTimeType);
                }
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
            // Only writable public properties are replaced, so read-only properties and indexers
            // are never encoded.
            foreach (var prop in modelType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (prop.CanWrite
                    && prop.SetMethod != null
                    && prop.GetIndexParameters().Length == 0
                    && !prop.PropertyType.IsPrimitive
                    && !prop.PropertyType.IsEnum)
                {
                    prop.SetValue(model, EncodeModel(prop.GetValue(model)));
                }
            }
        }

        /// <summary>
        /// Mutates the caller's list, so a fixed-type list throws here when an item becomes another
        /// type, and HtmlEncodeModel catches that.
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
            // The matches are taken from the last, so replacing one leaves the positions of those
            // before it as they were.
            foreach (Match match in Regex.Matches(value, Pattern_PhoneNumberFollowedByValue).Cast<Match>().Reverse())
            {
                // Empty matches produced by ".*" at the end of the input are skipped.
                if (!string.IsNullOrWhiteSpace(match.Value)
                    && !IsAPhoneNumber(match.Value))
                {
                    // Only this match is replaced, not other occurrences of its text.
                    value = value.Remove(match.Index, match.Length).Insert(match.Index, Encode(match.Value));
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
