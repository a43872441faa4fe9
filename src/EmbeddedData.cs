/*
 * Serves typed values from a resource embedded in the assembly, and rebuilds standalone arrays
 * from byte buffers. On first use of any accessor, the nested store's static constructor gets the
 * resource name through a delegate, decompresses the resource stream and reads four sections into
 * one shared instance: integers, longs, floats and doubles. The accessors then index straight into
 * those arrays. DeserializeArray is separate: it decompresses a given buffer and reads one typed
 * array from it.
 */
using System;
using System.IO;
using System.Reflection;

internal class EmbeddedData
{
    public EmbeddedData()
    {
    }

    public static int GetInt32(int index)
    {
        // Touching Instance runs the static constructor once, so the first call pays for reading
        // the whole resource. An index out of range, or a section that held no entries, throws.
        return EmbeddedData.ArrayStore.Instance.Ints[index];
    }

    public static long LongAt(int index)
    {
        return EmbeddedData.ArrayStore.Instance.Longs[index];
    }

    public static float FloatAt(int index)
    {
        return EmbeddedData.ArrayStore.Instance.Floats[index];
    }

    public static double DoubleAt(int index)
    {
        return EmbeddedData.ArrayStore.Instance.Doubles[index];
    }

    public static Array DeserializeArray(byte[] data)
    {
        // The decompressed stream is disposed in the finally block even when reading fails.
        Stream stream = StreamDecompressor.Decompress(new MemoryStream(data));
        try
        {
            return EmbeddedData.ArrayStore.ReadValue(stream);
        }
        finally
        {
            if (stream != null)
            {
                stream.Dispose();
            }
        }
    }

    public static string ResourceName()
    {
        // Each character is XORed with 97 in place, from the last index to the first, to produce
        // the resource name.
        char[] array = ";93+".ToCharArray();
        int index = array.Length;
        while ((index -= 1) >= 0)
        {
            array[index] = (char)(array[index] ^ 97);
        }
        return new string(array);
    }

    private sealed class ArrayStore
    {
        /// <summary>
        /// nameGetter must be assigned before Instance is created, because the private constructor
        /// calls it.
        /// </summary>
        static ArrayStore()
        {
            EmbeddedData.ArrayStore.nameGetter = new EmbeddedData.ResourceNameGetter(EmbeddedData.ResourceName);
            EmbeddedData.ArrayStore.Instance = new EmbeddedData.ArrayStore();
        }

        private ArrayStore()
        {
            // The resource stream is handed to the decompressor and is not disposed here.
            Stream stream = StreamDecompressor.Decompress(Assembly.GetExecutingAssembly().GetManifestResourceStream(EmbeddedData.ArrayStore.nameGetter()));
            this.Load(stream);
        }

        private void Load(Stream stream)
        {
            BinaryReader binaryReader = new BinaryReader(stream);
            // Each section starts with a count masked by its own XOR constant. A decoded count of
            // zero or less leaves that array null and moves on to the next section. Entries are
            // filled from the highest index down, so with a count of 3 the first stored value
            // lands at index 2.
            int count = binaryReader.ReadInt32() ^ 1840306995;
            if (count > 0)
            {
                this.Ints = new int[count];
                while ((count -= 1) >= 0)
                {
                    this.Ints[count] = binaryReader.ReadInt32() ^ (-1914829969 ^ -184672461);
                }
            }
            count = binaryReader.ReadInt32() ^ 1685816493;
            // Although written as a loop, this body runs at most once, because the inner loop
            // leaves count at -1.
            while (count > 0)
            {
                this.Longs = new long[count];
                while ((count -= 1) >= 0)
                {
                    this.Longs[count] = binaryReader.ReadInt64() ^ 1548630164;
                }
            }
            count = binaryReader.ReadInt32() ^ 940633796;
            while (count > 0)
            {
                this.Floats = new float[count];
                while ((count -= 1) >= 0)
                {
                    // Floats and doubles are stored without a mask.
                    this.Floats[count] = binaryReader.ReadSingle();
                }
            }
            count = binaryReader.ReadInt32() ^ 1281533723;
            while (count > 0)
            {
                this.Doubles = new double[count];
                while ((count -= 1) >= 0)
                {
                    this.Doubles[count] = binaryReader.ReadDouble();
                }
            }
        }

        internal static Array ReadValue(Stream stream)
        {
            BinaryReader binaryReader = new BinaryReader(stream);
            // The layout is a masked element count, then a type name, then a kind byte. Kinds 1
            // and 2 read bytes or chars directly and never resolve the type name.
            int count = binaryReader.ReadInt32() ^ 1827213046;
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
            // For other kinds the type name must resolve, since GetType is told to throw
            // otherwise. SetValue then rejects any value that doesn't fit the element type.
            Array array = Array.CreateInstance(Type.GetType(typeName, true), count);
            EmbeddedData.ArrayStore.FillArray(kind, array, count, binaryReader);
            return array;
        }

        private static void FillArray(byte kind, Array array, int count, BinaryReader reader)
        {
            for (int index = 0; index < count; index++)
            {
                object value;
                // Kinds 3 through 13 each map to one BinaryReader primitive. Any other kind throws
                // InvalidOperationException on the first element, or not at all when count is
                // zero.
                switch (kind)
                {
                    case 3:
                        value = reader.ReadBoolean();
                        break;
                    case 4:
                        value = reader.ReadDouble();
                        break;
                    case 5:
                        value = reader.ReadInt16();
                        break;
                    case 6:
                        value = reader.ReadInt32();
                        break;
                    case 7:
                        value = reader.ReadInt64();
                        break;
                    case 8:
                        value = reader.ReadSByte();
                        break;
                    case 9:
                        value = reader.ReadSingle();
                        break;
                    case 10:
                        value = reader.ReadUInt16();
                        break;
                    case 11:
                        value = reader.ReadUInt32();
                        break;
                    case 12:
                        value = reader.ReadUInt64();
                        break;
                    case 13:
                        value = reader.ReadDecimal();
                        break;
                    default:
                        throw new InvalidOperationException();
                }
                array.SetValue(value, index);
            }
        }

        private static readonly EmbeddedData.ResourceNameGetter nameGetter;

        public static readonly EmbeddedData.ArrayStore Instance;

        internal int[] Ints;

        internal long[] Longs;

        internal float[] Floats;

        internal double[] Doubles;
    }

    private delegate string ResourceNameGetter();
}
