// Stand-in for the FullSerializer library's fsPortableReflection (library not in the tree), written from the
// game's calls: only Resolve, which on .NET is the type itself.
using System;

namespace FullSerializer.Internal {
    public static class fsPortableReflection {
        public static Type Resolve(Type type) { return type; }
    }
}
