/*
 * Maps integer ids to strings stored in an embedded resource and caches every result. On the first
 * cache miss it opens the resource, reads the key settings from its header, and derives a seed
 * from seedOffset, AssemblyKeyProvider.GetAssemblyKey and a SessionHolder enumeration. Each entry
 * is found by mixing the id with that seed. The entry is then unmasked with a byte chain, can be
 * XORed with the public key token and can be decompressed. Finally it is decoded as UTF-16 or one
 * byte per char. Shared reader state is touched only under a lock on cache.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class StringResolver
{
	#region Fields

	/// <summary>
	/// After setup, -1 means each entry stores its own key length, 0 means entries have no key, and
	/// any other value is a fixed key length.
	/// </summary>
	private static short entryKeyLength;

	private static ResourceStreamReader reader;

	private static int state;

	private static CacheFlags flags;

	/// <summary>
	/// Set when the header's first value is nonzero; that key is then used for every entry.
	/// </summary>
	private static byte[] sharedKey;

	private static int seed;

	private static int seedOffset;

	private static ConcurrentDictionary<int, string> cache;

	private static byte[] publicKeyToken;

	#endregion

	#region Constructors and Destructors

	[MethodImpl(MethodImplOptions.NoInlining)]
	static StringResolver()
	{
		int num1 = -408779082;
		int num2 = -788434529 ^ num1;
		StringResolver.cache = new ConcurrentDictionary<int, string>();
		// seedOffset is read and cleared exactly once, in the setup branch of GetString(int,
		// bool).
		StringResolver.seedOffset += ~-~-(-~~-(-~~(num1 + -457137505 - num2)));
		StringResolver.flags |= (CacheFlags)16;
	}

	#endregion

	#region Public Methods and Operators

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string GetString(int p0)
	{
		string result;
		// Hits skip the lock; only misses reach the decoding path.
		if (StringResolver.cache.TryGetValue(p0, out result))
		{
			return result;
		}
		return StringResolver.GetString(p0, true);
	}

	#endregion

	#region Methods

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string GetString(int p0, bool p1)
	{
		int num = 663315528;
		int num2 = 985908069 ^ num;
		string text = null;
		bool redirected = false;
		// The loop repeats only for redirect entries, which replace p0 and first check whether the
		// new id is already cached.
		while (true)
		{
			if (redirected && StringResolver.cache.TryGetValue(p0, out text))
			{
				return text;
			}
			byte[] array;
			byte[] array3;
			byte[] value2;
			int num11;
			int num12;
			int num13;
			int num14;
			int currentState;
			lock (StringResolver.cache)
			{
				int num3;
				if (StringResolver.reader == null)
				{
					Assembly executingAssembly = Assembly.GetExecutingAssembly();
					Assembly callingAssembly = Assembly.GetCallingAssembly();
					StringResolver.state |= 1156357623 - num - num2;
					Assembly assembly = executingAssembly;
					StringBuilder stringBuilder = new StringBuilder();
					int charCode = 364847839 + num ^ num2;
					stringBuilder.Append((char)(charCode >> 16)).Append((char)charCode);
					charCode = (num ^ 448963431) - num2;
					stringBuilder.Append((char)(charCode >> 16)).Append((char)charCode);
					charCode = num + -617540466 + num2;
					stringBuilder.Append((char)charCode).Append((char)(charCode >> 16));
					charCode = (num ^ 449160039) - num2;
					stringBuilder.Append((char)(charCode >> 16)).Append((char)charCode);
					charCode = -171891996 + num ^ num2;
					stringBuilder.Append((char)charCode);
					Stream manifestResourceStream = assembly.GetManifestResourceStream(stringBuilder.ToString());
					StringResolver.reader = new ResourceStreamReader(manifestResourceStream);
					short num4 = (short)(StringResolver.reader.bx() ^ (short)~-(-~~-~-~((-985877252 ^ num) + num2)));
					if (num4 == 0)
					{
						StringResolver.entryKeyLength = (short)(StringResolver.reader.bx() ^ (short)(-~~-~-~-~(num + -171875575 ^ num2)));
					}
					else
					{
						StringResolver.sharedKey = StringResolver.reader.cc((int)num4);
					}
					// The executing assembly's name is used for the token, not the caller's.
					callingAssembly = executingAssembly;
					AssemblyName assemblyName = StringResolver.GetAssemblyName(callingAssembly);
					StringResolver.publicKeyToken = StringResolver.GetPublicKeyToken(assemblyName);
					num3 = StringResolver.seedOffset;
					StringResolver.seedOffset = 0;
					long num5 = AssemblyKeyProvider.GetAssemblyKey();
					num3 ^= (int)num5;
					num3 ^= 1799936998 - num - num2;
					num3 ^= num ^ 631917890 ^ num2;
					int num6 = 2069947243 - num + num2 ^ num3;
					int num7 = ((985915282 ^ num) - num2) * num6 % (num + -177961352 ^ num2);
					int num8 = 0;
					// The enumeration folds every step into num7, which is added to the seed.
					// Release runs in finally even if MoveNext throws.
					IValueSource<int> enumerator = ((IKeyEnumerable<int>)new SessionHolder.Session((-985908071 ^ num) + num2) { Revision = num7 }).GetEnumerator();
					try
					{
						while (((IStepEnumerator)enumerator).MoveNext())
						{
							int step = (int)((IStepEnumerator)enumerator).Current();
							num7 ^= num8 - step << 2;
							num8 += num7 >> 3;
						}
					}
					finally
					{
						if (enumerator != null)
						{
							enumerator.Release();
						}
					}
					num3 ^= ~-~-(-~~-~(num + 649529649 - num2));
					num3 += num7;
					StringResolver.state = StringResolver.state & (num ^ 893139991 ^ num2) ^ 171890591 - num + num2;
					StringResolver.seed = num3;
					if (((int)StringResolver.flags & -~-~~-(-~-~~(-1154747241 + num ^ num2))) == 0)
					{
						StringResolver.state = (num ^ 985806511) - num2;
					}
				}
				else
				{
					num3 = StringResolver.seed;
				}
				// A specific state value short-circuits to a fixed three-character string without
				// reading the resource.
				if (StringResolver.state == 171927765 - num + num2)
				{
					text = new string(new char[]
					{
						(char)(num + -171883715 - num2),
						'0',
						(char)(171883891 - num + num2)
					});
					return text;
				}
				int num9 = p0 ^ (-2035273240 ^ num) - num2 ^ num3;
				num9 ^= num + 1282968838 ^ num2;
				// The entry's stream position comes from the id XOR the seed, so the same id lands
				// elsewhere under a different seed.
				StringResolver.reader.ar().Position = (long)num9;
				if (StringResolver.sharedKey != null)
				{
					array = StringResolver.sharedKey;
				}
				else
				{
					short num10;
					if (StringResolver.entryKeyLength == -1)
					{
						num10 = (short)(StringResolver.reader.bx() ^ 1154778162 - num - num2 ^ num9);
					}
					else
					{
						num10 = StringResolver.entryKeyLength;
					}
					if (num10 == 0)
					{
						array = null;
					}
					else
					{
						array = StringResolver.reader.cc((int)num10);
						for (int i = 0; i != array.Length; i++)
						{
							// Key bytes cycle through the seed's four bytes; for example, i = 5
							// gives (5 & 3) << 3 = 8, the second-lowest byte.
							array[i] ^= (byte)(StringResolver.seed >> ((i & 3) << 3));
						}
					}
				}
				num11 = StringResolver.reader.bz() ^ num9 ^ ~-(-~~-~-~(num ^ -2137569326 ^ num2)) ^ num3;
				// A sentinel length marks a redirect: the next four bytes, reordered and XORed
				// with a seed-derived value, give the new id.
				if (num11 == num + -1154747255 + num2)
				{
					byte[] array2 = StringResolver.reader.cc(4);
					p0 = (num ^ 1165968955) - num2 ^ num3;
					p0 = (array2[2] | array2[3] << 16 | array2[0] << 8 | array2[1] << 24) ^ -p0;
					redirected = true;
					continue;
				}
				num12 = 1155240947 - num ^ num2;
				currentState = StringResolver.state;
				num13 = num11;
				num14 = currentState - 12;
				// num13 keeps the unmasked header, whose three bits choose single-byte chars,
				// compression and skipping the cache; the masked value is the payload length.
				num11 &= -886311798 + num + num2;
				array3 = StringResolver.reader.cc(num11);
				value2 = StringResolver.publicKeyToken;
			}
			bool flag3 = (num13 & (1691618165 - num ^ num2)) != 0;
			bool flag4 = (num13 & (num + 1975599845 - num2)) != 0;
			bool flag5 = (num13 & (num ^ 2059649893 ^ num2)) != 0;
			byte[] array4 = array;
			byte[] array5 = array3;
			byte[] array6 = array4;
			byte b2 = array6[1];
			int num15 = array5.Length;
			// Addition binds tighter than XOR: with length 5 and key[1] = 2, b3 is (16) ^ (9) =
			// 25.
			byte b3 = (byte)(11 + num15 ^ b2 + 7);
			uint num16 = (array6[0] | (uint)array6[2] << 8) + ((uint)b3 << 3);
			int num17 = 0;
			ushort num18 = 0;
			while (num17 < num15)
			{
				// A new linear-congruential value is drawn every second byte; its low byte serves
				// the even position and its high byte the odd one.
				if ((num17 & 1) == 0)
				{
					num16 = num16 * (uint)(num + -171669790 - num2) + (uint)(1156947510 - num ^ num2);
					num18 = (ushort)(num16 >> 16);
				}
				byte b4 = (byte)num18;
				num18 = (ushort)(num18 >> 8);
				byte b5 = array5[num17];
				array5[num17] = (byte)(b2 ^ b5 ^ b3 + 3 ^ b4);
				// Chaining on the previous masked byte means one changed byte alters the next
				// output byte.
				b3 = b5;
				num17++;
			}
			array3 = array5;
			if ((value2 != null) != !(num12 == currentState))
			{
				for (int j = 0; j < num11; j++)
				{
					// Token bytes repeat every eight positions and are rotated left by three bits,
					// for example 0x81 becomes 0x0C.
					byte b6 = value2[j & 7];
					b6 = (byte)(b6 << 3 | b6 >> 5);
					array3[j] ^= b6;
				}
			}
			byte[] array7;
			int length;
			if (!flag4)
			{
				length = num11;
				array7 = array3;
			}
			else
			{
				// The first four bytes hold the unpacked length in the order [1],[0],[3],[2], high
				// to low, and the packed data starts at offset 4.
				length = array3[2] | array3[0] << 16 | array3[3] << 8 | array3[1] << 24;
				array7 = new byte[length];
				StringResolver.Decompress(array3, 4, array7);
			}
			// Byte-per-char decoding applies only when the flag is set and the captured state
			// matched num12.
			if (flag3 && num14 == num12 - 12)
			{
				char[] array8 = new char[length];
				for (int k = 0; k < length; k++)
				{
					array8[k] = (char)array7[k];
				}
				text = new string(array8);
			}
			else
			{
				text = Encoding.Unicode.GetString(array7, 0, array7.Length);
			}
			num14 += (num ^ 985908196) - num2 + (num14 & 3) << 5;
			// If the captured state differs from the expected value, the decoded text is replaced
			// by a formatted number derived from the length and id.
			if (num14 != num12 - 12 + (171883930 - num + num2 + (num12 - 12 & 3) << 5))
			{
				int p3 = num11 + p0 ^ (-172259059 + num ^ num2) ^ num14 & 1154748546 - num - num2;
				StringBuilder stringBuilder2 = new StringBuilder();
				int num19 = -1154747165 + num + num2;
				stringBuilder2.Append((char)(byte)num19);
				text = p3.ToString(stringBuilder2.ToString());
			}
			// The result is cached under the current p0, which after a redirect is the target id,
			// not the one first requested.
			if (!flag5 & p1)
			{
				text = string.Intern(text);
				StringResolver.cache[p0] = text;
				// The check uses an exact match, so the release happens once, when the cache first
				// reaches 14 entries. A later miss reruns the setup branch because reader is null.
				if (StringResolver.cache.Count == 14)
				{
					lock (StringResolver.cache)
					{
						StringResolver.reader.cb();
						StringResolver.reader = null;
						StringResolver.sharedKey = null;
						StringResolver.publicKeyToken = null;
					}
				}
			}
			return text;
		}
	}

	private static AssemblyName GetAssemblyName(Assembly p0)
	{
		AssemblyName result;
		try
		{
			result = p0.GetName();
		}
		catch
		{
			// If GetName throws, the name is parsed from FullName instead.
			result = new AssemblyName(p0.FullName);
		}
		return result;
	}

	private static byte[] GetPublicKeyToken(AssemblyName p0)
	{
		byte[] publicKeyToken = p0.GetPublicKeyToken();
		if (publicKeyToken != null && publicKeyToken.Length == 0)
		{
			publicKeyToken = null;
		}
		return publicKeyToken;
	}

	private static void Decompress(byte[] p0, int p1, byte[] p2)
	{
		int i = 0;
		int num6;
		int num = 128;
		int num2 = 0;
		int num3 = p2.Length;
		while (i < num3)
		{
			// num starts at 128, so the first pass reads a flag byte; its bits are then tested
			// from the lowest bit upward, one per item.
			if ((num <<= 1) == 256)
			{
				num = 1;
				num2 = p0[p1++];
			}
			if ((num2 & num) != 0)
			{
				// A set bit means a back-reference. The bytes 0x08,0x05 give length (8 >> 2) + 3 =
				// 5 and distance 0x0805 & 1023 = 5.
				int num5 = (p0[p1] >> 2) + 3;
				int num7 = (p0[p1] << 8 | p0[p1 + 1]) & 1023;
				p1 += 2;
				num6 = i - num7;
				// A distance reaching before the output start ends decoding early, leaving the
				// rest of p2 zero.
				if (num6 < 0)
				{
					return;
				}
				while ((num5 = num5 - 1) >= 0 && i < num3)
				{
					// The copy runs byte by byte, so an overlapping distance repeats recent
					// output.
					p2[i++] = p2[num6++];
				}
			}
			else
			{
				p2[i++] = p0[p1++];
			}
		}
	}

	#endregion

	private sealed partial class ResourceStreamReader
	{
		private Stream ap;

		private byte[] aq;

		public ResourceStreamReader(Stream stream)
		{
			this.ap = stream;
			this.aq = new byte[4];
		}
	}
}
