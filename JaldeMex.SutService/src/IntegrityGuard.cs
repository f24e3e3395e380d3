/*
 * Hands out a 64-bit token built from this assembly's identity, but only when the direct caller
 * and the third stack frame both belong to this assembly; any other caller gets 0. The first valid
 * call computes the token under a lock and stores it in s_locker, and later calls return the
 * stored value. The token mixes the public key token bytes, the UTF-16 bytes of the assembly name
 * and eight bytes taken from two metadata tokens through a shift-and-xor hash.
 * ModuleSignatureProbe separately combines metadata tokens of several nested types through
 * BitMixer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;

internal static partial class IntegrityGuard
{
    private sealed class PlaceholderTypeM
    {
        #region constructors/destructors
        public PlaceholderTypeM ()
        {
        }
        #endregion
    }

    /// <summary>
    /// ComputeModuleSignature is marked NoInlining so it stays a distinct frame. It feeds the
    /// metadata tokens of ModuleSignatureProbe, ProductVersionProbe, AssemblyTokenSource and
    /// MetadataTypeProbe, plus ProductVersionProbe.GetVersionToken, into nested BitMixer calls.
    /// </summary>
    private sealed class ModuleSignatureProbe
    {
        #region constructors/destructors
        public ModuleSignatureProbe ()
        {
        }
        #endregion

        #region methods
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ComputeModuleSignature ()
        {
            return BitMixer.Combine(GetMetadataToken(typeof(ModuleSignatureProbe)), BitMixer.Mix(BitMixer.Merge(GetMetadataToken(typeof(ProductVersionProbe)), GetMetadataToken(typeof(AssemblyTokenSource))), BitMixer.Mix(GetMetadataToken(typeof(MetadataTypeProbe)) ^ -1054068048, ProductVersionProbe.GetVersionToken())));
        }
        #endregion
    }

    private sealed class MetadataTypeProbe
    {
        #region constructors/destructors
        public MetadataTypeProbe ()
        {
        }
        #endregion
    }

    private sealed partial class AssemblyTokenSource
    {
        #region constructors/destructors
        public AssemblyTokenSource ()
        {
        }
        #endregion
    }

    private sealed class UnusedMarker
    {
        #region constructors/destructors
        public UnusedMarker ()
        {
        }
        #endregion
    }

    private sealed partial class ProductVersionProbe
    {
        #region constructors/destructors
        public ProductVersionProbe ()
        {
        }
        #endregion
    }

    private sealed partial class IntegrityState
    {
        #region fields
        private int _counter;
        private int _lockValue;
        #endregion

        #region constructors/destructors
        /// <summary>
        /// Starts the stored status at 0, which GetIntegrityToken reads as "not computed yet".
        /// </summary>
        internal IntegrityState ()
        {
            SetGuardStatus(0L);
        }
        #endregion
    }

    /// <summary>
    /// Serves both as the lock object and as the holder of the cached token. The lock ensures only
    /// one thread runs the hash and stores the result.
    /// </summary>
    private static IntegrityState s_locker = new IntegrityState();

    /// <summary>
    ///     Ensures that only methods of this assembly can return valid value
    /// </summary>
    /// <returns>
    ///     Valid only if called from one of the methods of this assembly, otherwise it returns invalid value
    /// </returns>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static long GetIntegrityToken ()
    {
        // NoInlining keeps GetCallingAssembly pointed at the real caller, since inlining could
        // change which assembly it reports. Both checks must pass before anything is read or
        // computed.
        if ((Assembly.GetCallingAssembly() != typeof(IntegrityGuard).Assembly) ||
            (EnsureMinimumStackTraceCrossCallGuard() == false))
        {
            return 0;
        }

        long now;
        lock (s_locker)
        {
            now = s_locker.GetGuardStatus();
            // A nonzero stored value is returned at once. A freshly computed token that came out
            // as 0 would look uncached and be computed again on the next call.
            if (now != 0)
            {
                return now;
            }

            var currentAssembly = Assembly.GetExecutingAssembly();
            var values = new List<byte>();

            AssemblyName assemblyName;
            try
            {
                assemblyName = currentAssembly.GetName();
            }
            catch
            {
                // Falls back to parsing FullName if GetName throws. The name and the public key
                // token then come from that parsed string.
                assemblyName = new AssemblyName(currentAssembly.FullName);
            }

            // An empty token array is treated like null, so an unsigned assembly adds no key bytes
            // and the data starts with the name bytes.
            var pk = assemblyName.GetPublicKeyToken();
            if ((pk != null) && (pk.Length == 0))
            {
                pk = null; // could be zero-length array
            }

            if (pk != null)
            {
                values.AddRange(pk);
            }
            values.AddRange(Encoding.Unicode.GetBytes(assemblyName.Name));
            var mt1 = GetMetadataToken(typeof(IntegrityGuard));
            var mt2 = AssemblyTokenSource.GetToken();
            // Interleaves the four bytes of each metadata token in a fixed order: bytes 1, 2, 2,
            // 1, 3, 0, 0, 3, taking mt1 and mt2 in turn. Changing that order changes every token
            // this method produces.
            values.Add((byte)(mt1 >> 8));
            values.Add((byte)(mt2 >> 16));
            values.Add((byte)(mt1 >> 16));
            values.Add((byte)(mt2 >> 8));
            values.Add((byte)(mt1 >> 24));
            values.Add((byte)(mt2));
            values.Add((byte)(mt1));
            values.Add((byte)(mt2 >> 24));
            var valueCount = values.Count;

            //calculate the hash value
            const ulong initialValue = 0;
            // Worked step for a name whose first byte is 0x41. The add gives 0x41. Adding the
            // value shifted left by 20 gives 0x4100041. XOR with itself shifted right by 12
            // (0x4100) gives 0x4104141.
            var hashvalue = initialValue;
            for (var i = 0; i != valueCount; ++i)
            {
                hashvalue += values[i];
                hashvalue += hashvalue << 20;
                hashvalue ^= hashvalue >> 12;

                // Each input byte is set to zero once it has been folded in, so the list holds no
                // copy of the identity bytes after the loop.
                values[i] = 0; // we secure the value here, too
            }
            // A final round of shifts is applied after the loop. The ulong arithmetic wraps
            // silently on overflow before the result is cast to long and XORed with the fixed
            // constant.
            hashvalue += hashvalue << 6;
            hashvalue ^= hashvalue >> 22;
            hashvalue += hashvalue << 30;

            now = unchecked((long)hashvalue);

            now ^= -7216554871441093907L;
            s_locker.SetGuardStatus(now);
        }

        return now;
    }

    /// <summary>
    /// Adds a wrapper frame. MiniCrossCallGuard counts on exactly this chain: frame 0 is
    /// MiniCrossCallGuard, 1 is this method, 2 is GetIntegrityToken and 3 is whoever called
    /// GetIntegrityToken.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool EnsureMinimumStackTraceCrossCallGuard ()
    {
        if (MiniCrossCallGuard() == false)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    ///     Ensures that only methods of this assembly can return valid value
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool MiniCrossCallGuard ()
    {
        // Frame 3 is the caller of GetIntegrityToken. A missing frame or method, a
        // RuntimeMethodHandle declaring type, or a type from another assembly makes the check
        // return false. NoInlining on all three methods keeps that frame index stable.
        var st = new StackTrace();
        var sf = st.GetFrame(3);
        var m = sf == null ? null : sf.GetMethod();
        var type = m == null ? null : m.DeclaringType;
        if (type == typeof(RuntimeMethodHandle))
        {
            return false;
        }

        if (type == null)
        {
            return false;
        }

        if (type.Assembly != typeof(IntegrityGuard).Assembly)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the metadata token of the given type, the same value used as mt1 and in
    /// ComputeModuleSignature.
    /// </summary>
    private static int GetMetadataToken (Type type)
    {
        return type.MetadataToken;
    }
}
