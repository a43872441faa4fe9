/*
 * Serves numeric constants and typed arrays stored in compressed binary form. A singleton,
 * ResourceCache, is built on first use: it opens an embedded assembly resource whose name comes
 * from DecodeResourceName, decompresses it through StreamDecompressor, and fills the int, long,
 * float and double tables that the Get methods index into. DeserializeArray instead decompresses a
 * caller-supplied byte block, and ReadArray rebuilds one typed array from it.
 */
using System;
using System.Reflection;

internal class ResourceLoader
{
    /// <summary>
    /// The index is not range-checked here, so a bad index throws, as it does in the other three
    /// getters; a table whose stored count was zero or less stays null.
    /// </summary>
    public static int GetInt(int index)
    {
        return ResourceCache.Instance.Ints[index];
    }

    public static long GetLong(int index)
    {
        return ResourceCache.Instance.Longs[index];
    }

    public static float GetFloat(int index)
    {
        return ResourceCache.Instance.Floats[index];
    }

    public static double GetDouble(int index)
    {
        return ResourceCache.Instance.Doubles[index];
    }

    public static Array DeserializeArray(byte[] data)
    {
        // The finally block disposes the decompressed stream even when ReadArray throws.
        System.IO.Stream stream = StreamDecompressor.Decompress(new System.IO.MemoryStream(data));
        try
        {
            return ResourceCache.ReadArray(stream);
        }
        finally
        {
            if (stream != null)
            {
                stream.Dispose();
            }
        }
    }

    public static string DecodeResourceName()
    {
        char[] chars = "Éì×Á".ToCharArray();
        int i = chars.Length;
        // The post-decrement test makes i run from Length-1 down to 0, XORing every character with
        // 152.
        while ((i--) > 0)
        {
            chars[i] = (char)(chars[i] ^ 152);
        }
        return new string(chars);
    }

    private delegate string NameProvider();

    private sealed class ResourceCache
    {
        private static readonly NameProvider resourceNameProvider;
        public static readonly ResourceCache Instance;
        internal int[] Ints;
        internal long[] Longs;
        internal float[] Floats;
        internal double[] Doubles;

        static ResourceCache()
        {
            // The delegate must be assigned before Instance is built, because the private
            // constructor invokes it; swapping these two lines would make that call fail on a null
            // delegate.
            resourceNameProvider = new NameProvider(DecodeResourceName);
            Instance = new ResourceCache();
        }

        private ResourceCache()
        {
            System.IO.Stream stream = StreamDecompressor.Decompress(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameProvider.Invoke()));
            Load(stream);
        }

        /// <summary>
        /// The data holds four sections in fixed order: ints, longs, floats, doubles. Each section
        /// is an Int32 count XORed with its own key, followed by that many elements. Elements fill
        /// the table from the end, so with a count of 3 the first value read goes to index 2. A
        /// count of zero or less reads no elements, so the next section header follows directly.
        /// </summary>
        private void Load(System.IO.Stream stream)
        {
            System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);

            int count = reader.ReadInt32() ^ 1135348548;
            if (count > 0)
            {
                Ints = new int[count];
                while (--count >= 0)
                {
                    // Ints and longs are each unmasked with a per-table key; floats and doubles
                    // are read unchanged.
                    Ints[count] = reader.ReadInt32() ^ 1914064378;
                }
            }

            count = reader.ReadInt32() ^ 1952817241;
            if (count > 0)
            {
                Longs = new long[count];
                while (--count >= 0)
                {
                    Longs[count] = reader.ReadInt64() ^ 686274982L;
                }
            }

            count = reader.ReadInt32() ^ 645018666;
            if (count > 0)
            {
                Floats = new float[count];
                while (--count >= 0)
                {
                    Floats[count] = reader.ReadSingle();
                }
            }

            count = reader.ReadInt32() ^ 29755872;
            if (count > 0)
            {
                Doubles = new double[count];
                while (--count >= 0)
                {
                    Doubles[count] = reader.ReadDouble();
                }
            }
        }

        /// <summary>
        /// The header is a masked length, a type name and a kind byte. Kinds 1 and 2 return byte[]
        /// and char[] directly without using the type name.
        /// </summary>
        internal static Array ReadArray(System.IO.Stream stream)
        {
            System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
            int length = reader.ReadInt32() ^ 1999859881;
            string typeName = reader.ReadString();
            byte kind = reader.ReadByte();

            if (kind == 1)
            {
                byte[] bytes = new byte[length];
                reader.Read(bytes, 0, length);
                return bytes;
            }
            if (kind == 2)
            {
                return reader.ReadChars(length);
            }

            // Type.GetType with throwOnError set throws if the name cannot be resolved.
            Array result = Array.CreateInstance(Type.GetType(typeName, true), length);
            FillArray(kind, result, length, reader);
            return result;
        }

        /// <summary>
        /// Each kind from 3 to 13 selects one BinaryReader method. Any other kind throws on the
        /// first element, but only when length is above zero. SetValue needs the boxed value to
        /// match the element type named in the header.
        /// </summary>
        private static void FillArray(byte kind, Array target, int length, System.IO.BinaryReader reader)
        {
            int i = 0;
            while (i < length)
            {
                object value;
                switch (kind)
                {
                    case 3: value = reader.ReadBoolean(); break;
                    case 4: value = reader.ReadDouble(); break;
                    case 5: value = reader.ReadInt16(); break;
                    case 6: value = reader.ReadInt32(); break;
                    case 7: value = reader.ReadInt64(); break;
                    case 8: value = reader.ReadSByte(); break;
                    case 9: value = reader.ReadSingle(); break;
                    case 10: value = reader.ReadUInt16(); break;
                    case 11: value = reader.ReadUInt32(); break;
                    case 12: value = reader.ReadUInt64(); break;
                    case 13: value = reader.ReadDecimal(); break;
                    default: throw new InvalidOperationException();
                }
                target.SetValue(value, i);
                i++;
            }
        }
    }
}
