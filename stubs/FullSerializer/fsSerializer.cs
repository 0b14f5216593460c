// Stand-in for the FullSerializer library's fsSerializer (library not in the tree), written from the game's calls:
// object <-> fsData for what the game's data classes hold (public fields of classes, arrays, List<>,
// Dictionary<string,>, enums as names, strings, bools, ints, longs, floats, doubles). Nullable<T> goes through the
// project's own fsNullableConverter. JSON keys a class lacks are skipped; fields missing from the JSON keep their
// defaults; a string where a number is held (or the reverse) is a failure.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using FullSerializer.Internal;

namespace FullSerializer {
    public class fsSerializer {
        private readonly List<fsConverter> _converters = new List<fsConverter>();

        public fsSerializer() {
            _converters.Add(new fsNullableConverter { Serializer = this });
        }

        private fsConverter ConverterFor(Type type) {
            foreach (var c in _converters)
                if (c.CanProcess(type)) return c;
            return null;
        }

        internal static object NewInstance(Type type) {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type); // e.g. classes with only a constructor taking arguments
        }

        /// <summary>
        /// Only public instance fields are read and written, and fields marked [NonSerialized] are
        /// still written. FullSerializer, by contrast, also takes auto-properties and non-public
        /// fields marked [SerializeField] or [fsProperty], and skips those it is told to ignore.
        /// </summary>
        private static FieldInfo[] Fields(Type type) {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public);
        }

        private static bool IsNumber(Type t) {
            return t == typeof(int) || t == typeof(long) || t == typeof(float) || t == typeof(double);
        }

        public fsResult TrySerialize(Type storageType, object instance, out fsData data) {
            data = fsData.Null;
            var converter = ConverterFor(storageType);
            if (converter != null) {
                if (instance == null) return fsResult.Success;
                return converter.TrySerialize(instance, out data, storageType);
            }
            if (instance == null) return fsResult.Success;

            if (instance is string) data = new fsData((string)instance);
            else if (instance is bool) data = new fsData((bool)instance);
            else if (storageType.IsEnum) data = new fsData(instance.ToString());
            else if (instance is float) data = new fsData(double.Parse(((float)instance).ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
            else if (instance is double) data = new fsData((double)instance);
            else if (IsNumber(storageType)) data = new fsData(Convert.ToInt64(instance, CultureInfo.InvariantCulture));
            else if (instance is IDictionary) {
                var dict = new Dictionary<string, fsData>();
                Type valueType = storageType.IsGenericType ? storageType.GetGenericArguments()[1] : typeof(object);
                foreach (DictionaryEntry e in (IDictionary)instance) {
                    fsData item;
                    var r = TrySerialize(valueType, e.Value, out item);
                    if (r.Failed) return r;
                    dict[(string)e.Key] = item;
                }
                data = new fsData(dict);
            }
            else if (instance is IList) {
                var list = new List<fsData>();
                Type elemType = ElementType(storageType);
                foreach (object o in (IList)instance) {
                    fsData item;
                    var r = TrySerialize(elemType, o, out item);
                    if (r.Failed) return r;
                    list.Add(item);
                }
                data = new fsData(list);
            }
            else {
                // The object is written from its runtime type's fields. No "$type" entry is added,
                // even when that type differs from storageType, and there is no "$id"/"$ref"
                // reference tracking. FullSerializer adds those entries where needed.
                var dict = new Dictionary<string, fsData>();
                foreach (var f in Fields(instance.GetType())) {
                    fsData item;
                    var r = TrySerialize(f.FieldType, f.GetValue(instance), out item);
                    if (r.Failed) return r;
                    dict[f.Name] = item;
                }
                data = new fsData(dict);
            }
            return fsResult.Success;
        }

        private static Type ElementType(Type listType) {
            if (listType.IsArray) return listType.GetElementType();
            return listType.IsGenericType ? listType.GetGenericArguments()[0] : typeof(object);
        }

        public fsResult TryDeserialize(fsData data, Type storageType, ref object result) {
            if (data.IsNull) {
                result = null;
                return fsResult.Success;
            }
            var converter = ConverterFor(storageType);
            if (converter != null) {
                if (result == null) result = converter.CreateInstance(data, storageType);
                return converter.TryDeserialize(data, ref result, storageType);
            }

            Type t = storageType;
            if (t == typeof(string)) {
                if (!data.IsString) return Mismatch(data, t);
                result = data.AsString;
            }
            else if (t == typeof(bool)) {
                if (!data.IsBool) return Mismatch(data, t);
                result = data.AsBool;
            }
            else if (t.IsEnum) {
                if (!data.IsString || !Enum.IsDefined(t, data.AsString)) return Mismatch(data, t);
                result = Enum.Parse(t, data.AsString);
            }
            else if (IsNumber(t)) {
                if (!data.IsInt64 && !data.IsDouble) return Mismatch(data, t);
                try { result = Convert.ChangeType(data.Value, t, CultureInfo.InvariantCulture); }
                catch (OverflowException) { return Mismatch(data, t); }
            }
            else if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) {
                if (!data.IsList) return Mismatch(data, t);
                var items = data.AsList;
                Type elemType = ElementType(t);
                IList list = t.IsArray ? (IList)Array.CreateInstance(elemType, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++) {
                    object item = null;
                    var r = TryDeserialize(items[i], elemType, ref item);
                    if (r.Failed) return r;
                    if (t.IsArray) list[i] = item;
                    else list.Add(item);
                }
                result = list;
            }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) {
                if (!data.IsDictionary) return Mismatch(data, t);
                Type valueType = t.GetGenericArguments()[1]; // keys are strings
                var dict = (IDictionary)Activator.CreateInstance(t);
                foreach (var pair in data.AsDictionary) {
                    object value = null;
                    var r = TryDeserialize(pair.Value, valueType, ref value);
                    if (r.Failed) return r;
                    dict[pair.Key] = value;
                }
                result = dict;
            }
            else {
                if (!data.IsDictionary) return Mismatch(data, t);
                // A JSON object becomes an instance of t itself, or fills the result passed in
                // when it already is one, because no "$type" entry is read. FullSerializer instead
                // builds the type that entry names.
                if (result == null || !t.IsInstanceOfType(result)) result = NewInstance(t);
                var json = data.AsDictionary;
                foreach (var f in Fields(result.GetType())) {
                    fsData item;
                    if (!json.TryGetValue(f.Name, out item)) continue; // keeps the field's default
                    object value = null;
                    var r = TryDeserialize(item, f.FieldType, ref value);
                    if (r.Failed) return fsResult.Fail(t.Name + "." + f.Name + ": " + r.FormattedMessages);
                    f.SetValue(result, value);
                }
            }
            return fsResult.Success;
        }

        private static fsResult Mismatch(fsData data, Type type) {
            return fsResult.Fail("cannot read " + fsJsonPrinter.CompressedJson(data) + " as " + type.Name);
        }
    }
}
