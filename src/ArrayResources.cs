/*
 * Supplies numeric arrays and deserialized arrays from masked binary data. The first use of
 * ResourceStore runs its static constructor, which opens the embedded resource named by GetText,
 * passes it through StreamDecompressor.Decompress and loads four typed arrays into the shared
 * Instance. After that, the getters only index into those arrays. Deserialize sends a caller's
 * bytes through the same decompression to ReadObject, which builds one array from a masked length,
 * a type name and a kind byte.
 */
using System;
using System.IO;
using System.Reflection;

internal class ArrayResources
{
    /// <summary>
    /// Throws IndexOutOfRangeException for a bad index, and NullReferenceException when the stored
    /// count for this section was zero or negative, because Load then leaves the array null.
    /// </summary>
    public static int GetInt(int index)
    {
        return ResourceStore.Instance.Ints[index];
    }

    public static long GetLong(int index)
    {
        return ResourceStore.Instance.Longs[index];
    }

    public static float GetFloat(int index)
    {
        return ResourceStore.Instance.Floats[index];
    }

    public static double GetDouble(int index)
    {
        return ResourceStore.Instance.Doubles[index];
    }

    public static Array Deserialize(byte[] data)
    {
        // The using block disposes the decompressed stream once ReadObject returns.
        using (Stream stream = StreamDecompressor.Decompress(new MemoryStream(data)))
        {
            return ResourceStore.ReadObject(stream);
        }
    }

    public static string GetText()
    {
        char[] chars = "îÕÍÞÔ".ToCharArray();
        int index = chars.Length;
        // Each character is XORed with 159, from the last to the first, and the result is the
        // manifest resource name the store loads.
        while ((index = index - 1) >= 0)
        {
            chars[index] = (char)(chars[index] ^ 159);
        }
        return new string(chars);
    }

    private sealed class ResourceStore
    {
        /// <summary>
        /// Bound to GetText and called once, by the instance constructor, to get the resource name.
        /// </summary>
        private static readonly NameProvider nameProvider;

        public static readonly ResourceStore Instance;

        internal int[] Ints;

        internal long[] Longs;

        internal float[] Floats;

        internal double[] Doubles;

        static ResourceStore()
        {
            // This must be assigned before Instance is created, because the instance constructor
            // invokes it and would otherwise call a null delegate.
            nameProvider = new NameProvider(ArrayResources.GetText);
            Instance = new ResourceStore();
        }

        private ResourceStore()
        {
            Stream stream = StreamDecompressor.Decompress(Assembly.GetExecutingAssembly().GetManifestResourceStream(nameProvider()));
            Load(stream);
        }

        private void Load(Stream stream)
        {
            int count;
            BinaryReader binaryReader = new BinaryReader(stream);
            // Each section starts with an Int32, XORed with its own constant, that gives the
            // element count. Elements are stored from the last index down to the first. If a count
            // is zero or negative, that section reads nothing and its array stays null, so the
            // next header follows immediately.
            count = binaryReader.ReadInt32() ^ 1737502990;
            if (count > 0)
            {
                Ints = new int[count];
                while ((count = count - 1) >= 0)
                {
                    Ints[count] = binaryReader.ReadInt32() ^ 262229062;
                }
            }
            count = binaryReader.ReadInt32() ^ 1851065910;
            // The inner loop always leaves count at -1, so this while body runs at most once,
            // just like the if above.
            while (count > 0)
            {
                Longs = new long[count];
                while ((count = count - 1) >= 0)
                {
                    // The int mask is widened to long, and because it is positive it changes only
                    // the low 32 bits.
                    Longs[count] = binaryReader.ReadInt64() ^ 432508855;
                }
            }
            count = binaryReader.ReadInt32() ^ 511512313;
            while (count > 0)
            {
                Floats = new float[count];
                while ((count = count - 1) >= 0)
                {
                    // Floats and doubles are read without a mask.
                    Floats[count] = binaryReader.ReadSingle();
                }
            }
            count = binaryReader.ReadInt32() ^ 2046753327;
            while (count > 0)
            {
                Doubles = new double[count];
                while ((count = count - 1) >= 0)
                {
                    Doubles[count] = binaryReader.ReadDouble();
                }
            }
        }

        internal static Array ReadObject(Stream stream)
        {
            BinaryReader binaryReader = new BinaryReader(stream);
            int count = binaryReader.ReadInt32() ^ 53400216;
            // Kinds 1 and 2 read this name but ignore it; kind 2 decodes characters with the
            // reader's default UTF-8 encoding.
            string typeName = binaryReader.ReadString();
            byte kind = binaryReader.ReadByte();
            if (kind == 1)
            {
                byte[] bytes = new byte[count];
                binaryReader.Read(bytes, 0, count);
                return bytes;
            }
            if (kind == 2)
            {
                return binaryReader.ReadChars(count);
            }
            // Passing true makes Type.GetType throw if the name can't be resolved. The element
            // type must also accept each value FillArray reads, or SetValue throws.
            Array array = Array.CreateInstance(Type.GetType(typeName, true), count);
            FillArray(kind, array, count, binaryReader);
            return array;
        }

        private static void FillArray(byte kind, Array array, int length, BinaryReader binaryReader)
        {
            int index = 0;
            while (index < length)
            {
                object value;
                switch (kind)
                {
                    case 3:
                        value = binaryReader.ReadBoolean();
                        break;
                    case 4:
                        value = binaryReader.ReadDouble();
                        break;
                    case 5:
                        value = binaryReader.ReadInt16();
                        break;
                    case 6:
                        value = binaryReader.ReadInt32();
                        break;
                    case 7:
                        value = binaryReader.ReadInt64();
                        break;
                    case 8:
                        value = binaryReader.ReadSByte();
                        break;
                    case 9:
                        value = binaryReader.ReadSingle();
                        break;
                    case 10:
                        value = binaryReader.ReadUInt16();
                        break;
                    case 11:
                        value = binaryReader.ReadUInt32();
                        break;
                    case 12:
                        value = binaryReader.ReadUInt64();
                        break;
                    case 13:
                        value = binaryReader.ReadDecimal();
                        break;
                    default:
                        // An unknown kind only throws when length is above zero, so an empty array
                        // is returned whatever its kind.
                        throw new InvalidOperationException();
                }
                array.SetValue(value, index);
                index++;
            }
        }
    }

    private delegate string NameProvider();
}
