// Stand-in for the FullSerializer library's fsResult (library not in the tree), written from the game's calls:
// success or failure of a (de)serialization, with the failure's message.
using System;

namespace FullSerializer {
    public struct fsResult {
        private string _error;

        public static readonly fsResult Success = new fsResult();

        public static fsResult Fail(string message) { return new fsResult { _error = message }; }

        public bool Failed { get { return _error != null; } }
        public string FormattedMessages { get { return _error ?? string.Empty; } }

        // FullSerializerInterface relies on this to throw whenever the result is not clean.
        public void AssertSuccessWithoutWarnings() {
            if (Failed) throw new Exception("FullSerializer: " + _error);
        }
    }
}
