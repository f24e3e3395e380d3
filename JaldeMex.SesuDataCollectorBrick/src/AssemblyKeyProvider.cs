/*
 * Derives a 64-bit key from the executing assembly's identity and returns it only when the caller
 * is code from this same assembly. GetAssemblyKey checks the calling assembly and the stack frame
 * above it, then computes the key once under a lock on keyStore. Metadata tokens of this class and
 * its nested types feed the key and ComputeTokenChecksum.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class AssemblyKeyProvider
{
	#region Fields

	/// <summary>
	/// Serves as both the lock and the holder of the key. Its constructor passes zero to ay, and
	/// GetAssemblyKey treats a zero from ay() as not yet computed.
	/// </summary>
	private static KeyStore keyStore = new KeyStore();

	#endregion

	#region Public Methods and Operators

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static long GetAssemblyKey()
	{
		// NoInlining keeps GetCallingAssembly and the frame count in IsCalledFromOwnAssembly
		// pointing at the real caller. Any caller from outside gets 0.
		if (Assembly.GetCallingAssembly() != typeof(AssemblyKeyProvider).Assembly || !AssemblyKeyProvider.IsTrustedCaller())
		{
			return 0L;
		}
		long result;
		lock (AssemblyKeyProvider.keyStore)
		{
			long num = AssemblyKeyProvider.keyStore.ay();
			if (num == 0L)
			{
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				var list = new List<byte>();
				AssemblyName name;
				try
				{
					name = executingAssembly.GetName();
				}
				catch
				{
					name = new AssemblyName(executingAssembly.FullName);
				}
				byte[] publicKeyToken = name.GetPublicKeyToken();
				// An empty token becomes null, so an unsigned assembly adds no token bytes.
				if (publicKeyToken != null && publicKeyToken.Length == 0)
				{
					publicKeyToken = null;
				}
				if (publicKeyToken != null)
				{
					list.AddRange(publicKeyToken);
				}
				list.AddRange(Encoding.Unicode.GetBytes(name.Name));
				int num2 = AssemblyKeyProvider.GetMetadataToken(typeof(AssemblyKeyProvider));
				int num3 = AssemblyMarker.bd();
				// The bytes of the two ints are interleaved in a fixed order, and changing that
				// order changes the key.
				list.Add((byte)(num2 >> 8));
				list.Add((byte)(num3 >> 16));
				list.Add((byte)(num2 >> 16));
				list.Add((byte)(num3 >> 8));
				list.Add((byte)(num2 >> 24));
				list.Add((byte)num3);
				list.Add((byte)num2);
				list.Add((byte)(num3 >> 24));
				int count = list.Count;
				ulong num4 = 0UL;
				// For a first byte of 1, num4 goes 1, then 1048577 after the shift-add, then
				// 1048833 after the shift-xor. Each list entry is zeroed once it has been mixed
				// in.
				for (int i = 0; i != count; i++)
				{
					num4 += (ulong)list[i];
					num4 += num4 << 20;
					num4 ^= num4 >> 12;
					list[i] = 0;
				}
				num4 += num4 << 6;
				num4 ^= num4 >> 22;
				num4 += num4 << 30;
				num = (long)num4;
				num ^= -5547295305560681176L;
				AssemblyKeyProvider.keyStore.ay(num);
			}
			result = num;
		}
		return result;
	}

	#endregion

	#region Methods

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsTrustedCaller()
	{
		if (!AssemblyKeyProvider.IsCalledFromOwnAssembly())
		{
			return false;
		}
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsCalledFromOwnAssembly()
	{
		var stackTrace = new System.Diagnostics.StackTrace();
		// Frame 0 is this method, frame 1 is IsTrustedCaller and frame 2 is GetAssemblyKey, so
		// frame 3 is the code that called GetAssemblyKey.
		System.Diagnostics.StackFrame frame = stackTrace.GetFrame(3);
		MethodBase methodBase = (frame != null) ? frame.GetMethod() : null;
		Type type = (methodBase != null) ? methodBase.DeclaringType : null;
		if (type == typeof(RuntimeMethodHandle))
		{
			return false;
		}
		if (type == null)
		{
			return false;
		}
		if (type.Assembly != typeof(AssemblyKeyProvider).Assembly)
		{
			return false;
		}
		return true;
	}

	private static int GetMetadataToken(Type type)
	{
		return type.MetadataToken;
	}

	#endregion

	#region Nested Types

	private sealed partial class KeyStore
	{
		private int aw;

		private int ax;

		internal KeyStore()
		{
			this.ay(0L);
		}
	}

	private sealed class ConsistencyChecker
	{
		/// <summary>
		/// Feeds the metadata tokens of ConsistencyChecker, HandleMarker, AssemblyMarker and
		/// RuntimeMarker, plus HandleMarker.bh(), into TokenHashing calls, so the result depends on
		/// those types' tokens.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeTokenChecksum()
		{
			return TokenHashing.ba(
				AssemblyKeyProvider.GetMetadataToken(typeof(ConsistencyChecker)),
				TokenHashing.bc(
					TokenHashing.bb(AssemblyKeyProvider.GetMetadataToken(typeof(HandleMarker)), AssemblyKeyProvider.GetMetadataToken(typeof(AssemblyMarker))),
					TokenHashing.bc(AssemblyKeyProvider.GetMetadataToken(typeof(RuntimeMarker)) ^ 985647731, HandleMarker.bh())));
		}
	}

	private sealed partial class AssemblyMarker
	{
	}

	private sealed class ConfigMarker
	{
	}

	private sealed class RuntimeMarker
	{
	}

	private sealed class ReservedMarker
	{
	}

	private sealed partial class HandleMarker
	{
	}

	#endregion
}
