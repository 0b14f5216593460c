// Stand-in for the FullSerializer library's fsData (library not in the tree), written from the game's calls:
// one parsed JSON value - null, bool, integer (long), real (double), string, list or object.
using System.Collections.Generic;

namespace FullSerializer {
    public sealed class fsData {
        private readonly object _value;

        public static readonly fsData Null = new fsData();

        public fsData() { }
        public fsData(bool b) { _value = b; }
        public fsData(long i) { _value = i; }
        public fsData(double d) { _value = d; }
        public fsData(string s) { _value = s; }
        public fsData(List<fsData> list) { _value = list; }
        public fsData(Dictionary<string, fsData> dict) { _value = dict; }

        public bool IsNull { get { return _value == null; } }
        public bool IsBool { get { return _value is bool; } }
        public bool IsInt64 { get { return _value is long; } }
        public bool IsDouble { get { return _value is double; } }
        public bool IsString { get { return _value is string; } }
        public bool IsList { get { return _value is List<fsData>; } }
        public bool IsDictionary { get { return _value is Dictionary<string, fsData>; } }

        public bool AsBool { get { return (bool)_value; } }
        public long AsInt64 { get { return (long)_value; } }
        public double AsDouble { get { return (double)_value; } }
        public string AsString { get { return (string)_value; } }
        public List<fsData> AsList { get { return (List<fsData>)_value; } }
        public Dictionary<string, fsData> AsDictionary { get { return (Dictionary<string, fsData>)_value; } }

        // The raw value (long, double, bool, string, ...), for numeric conversion.
        internal object Value { get { return _value; } }
    }
}
