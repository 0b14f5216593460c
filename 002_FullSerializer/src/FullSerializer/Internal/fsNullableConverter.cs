/*
 * Lets Nullable<T> values be stored and read back as their underlying T, so the data holds no
 * trace of the nullable wrapper. CanProcess claims only constructed Nullable<> types. Both
 * directions hand the work back to Serializer, passing the type argument in place of the storage
 * type.
 */
using System;
using FullSerializer;

namespace FullSerializer.Internal {
    // Implements a pseudo converter that skips Nullable<T> types, as we do
    // not want to serialize their annotation.
    public class fsNullableConverter : fsConverter {
        public override bool CanProcess(System.Type type) {
            // The IsGenericType test comes first because GetGenericTypeDefinition throws on a
            // non-generic type.
            return fsPortableReflection.Resolve(type).IsGenericType &&
                   type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        public override fsResult TrySerialize(
            object instance,
            out fsData serialized,
            System.Type storageType
            ) {
            return Serializer.TrySerialize(
                Nullable.GetUnderlyingType(storageType),
                instance,
                out serialized);
        }

        public override fsResult TryDeserialize(
            fsData data,
            ref object instance,
            System.Type storageType
            ) {
            return Serializer.TryDeserialize(
                data,
                Nullable.GetUnderlyingType(storageType),
                ref instance);
        }

        public override object CreateInstance(fsData data, System.Type storageType) {
            return storageType;
        }
    }
}
