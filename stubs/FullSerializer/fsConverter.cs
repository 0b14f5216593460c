// Stand-in for the FullSerializer library's converter base classes (library not in the tree), written from the
// game's calls: the shape the project's own fsNullableConverter overrides.
using System;

namespace FullSerializer {
    public abstract class fsBaseConverter {
        // The serializer that owns this converter; converters call back into it for inner values.
        public fsSerializer Serializer;

        public virtual object CreateInstance(fsData data, Type storageType) {
            return fsSerializer.NewInstance(storageType);
        }

        public abstract fsResult TrySerialize(object instance, out fsData serialized, Type storageType);
        public abstract fsResult TryDeserialize(fsData data, ref object instance, Type storageType);
    }

    public abstract class fsConverter : fsBaseConverter {
        public abstract bool CanProcess(Type type);
    }
}
