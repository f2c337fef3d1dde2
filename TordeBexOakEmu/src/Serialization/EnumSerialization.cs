/*
 * Guards the enum read and write paths by requiring a one-byte enum, throwing
 * NotSupportedException that names the enum's underlying type otherwise.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Serialization
{
    internal static class EnumSerialization
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void EnsureByteSized<TEnum>() where TEnum : struct, Enum
        {
            // Checks size only, so enums backed by byte or sbyte both pass.
            if (Unsafe.SizeOf<TEnum>() != 1)
            {
                ThrowNotByteSized<TEnum>();
            }
        }

        [DoesNotReturn]
        private static void ThrowNotByteSized<TEnum>()
            where TEnum : struct, Enum => throw new NotSupportedException($"Only enums with an underlying type of byte can be serialized; {typeof(TEnum)} has an underlying type of {Enum.GetUnderlyingType(typeof(TEnum))}.");
    }
}
