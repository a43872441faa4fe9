/*
 * Supplies numeric constants and typed arrays read from binary data. A shared ResourceStore opens
 * a manifest resource whose name GetResourceName builds, passes it through
 * StreamDecompressor.Decompress, and fills four tables that IntAt, LongAt, FloatAt and DoubleAt
 * index into. DeserializeArray sends caller-supplied bytes through the same Decompress call and
 * parses one array from them with ReadObject.
 */
using System;
using System.IO;
using System.Reflection;

internal class EmbeddedResource
{
  /// <summary>
  /// If the stored Ints count was zero or negative, Load leaves the table null and this throws
  /// NullReferenceException; the other accessors behave the same way.
  /// </summary>
  public static int IntAt(int index) => EmbeddedResource.ResourceStore.Instance.Ints[index];

  public static long LongAt(int index) => EmbeddedResource.ResourceStore.Instance.Longs[index];

  public static float FloatAt(int index) => EmbeddedResource.ResourceStore.Instance.Floats[index];

  public static double DoubleAt(int index) => EmbeddedResource.ResourceStore.Instance.Doubles[index];

  public static Array DeserializeArray(byte[] data)
  {
    using (Stream stream = StreamDecompressor.Decompress(new MemoryStream(data)))
      return EmbeddedResource.ResourceStore.ReadObject(stream);
  }

  public static string GetResourceName()
  {
    // Each character is XORed with 113, working from the last character to the first; applying the
    // same XOR again gives back the input.
    char[] chars = "\u0014%8 ".ToCharArray();
    int index = chars.Length;
    while (--index >= 0)
      chars[index] = (char) (chars[index] ^ 113);
    return new string(chars);
  }

  private sealed class ResourceStore
  {
    /// <summary>
    /// This field is declared before Instance because static initializers run in textual order. If
    /// the order were reversed, the constructor would call a null delegate.
    /// </summary>
    private static readonly EmbeddedResource.StringGetter ResourceNameGetter = new EmbeddedResource.StringGetter(EmbeddedResource.GetResourceName);
    public static readonly EmbeddedResource.ResourceStore Instance = new EmbeddedResource.ResourceStore();
    internal int[] Ints;
    internal long[] Longs;
    internal float[] Floats;
    internal double[] Doubles;

    private ResourceStore()
    {
      Stream stream = StreamDecompressor.Decompress(Assembly.GetExecutingAssembly().GetManifestResourceStream(EmbeddedResource.ResourceStore.ResourceNameGetter.Invoke()));
      this.Load(stream);
    }

    private void Load(Stream stream)
    {
      BinaryReader reader = new BinaryReader(stream);
      // The sections must be read in order: ints, longs, floats, then doubles. Each starts with a
      // count XORed with its own constant. Values fill from the highest index down, so the stored
      // order is reversed. Ints and longs are also XORed per element, while floats and doubles are
      // read unchanged.
      int count = reader.ReadInt32() ^ 1736991536;
      if (count > 0)
      {
        this.Ints = new int[count];
        while (--count >= 0)
          this.Ints[count] = reader.ReadInt32() ^ 2008323961;
      }
      count = reader.ReadInt32() ^ 1154908216;
      if (count > 0)
      {
        this.Longs = new long[count];
        while (--count >= 0)
          this.Longs[count] = reader.ReadInt64() ^ 941809287L;
      }
      count = reader.ReadInt32() ^ 881645582;
      if (count > 0)
      {
        this.Floats = new float[count];
        while (--count >= 0)
          this.Floats[count] = reader.ReadSingle();
      }
      count = reader.ReadInt32() ^ 1644244890;
      if (count > 0)
      {
        this.Doubles = new double[count];
        while (--count >= 0)
          this.Doubles[count] = reader.ReadDouble();
      }
    }

    internal static Array ReadObject(Stream stream)
    {
      BinaryReader reader = new BinaryReader(stream);
      // The header is an XORed element count, a type name and a kind byte. Kinds 1 and 2 return a
      // byte[] or char[] directly and ignore the type name.
      int count = reader.ReadInt32() ^ 1793122750;
      string typeName = reader.ReadString();
      byte kind = reader.ReadByte();
      if (kind == 1)
      {
        byte[] bytes = new byte[count];
        reader.Read(bytes, 0, count);
        return bytes;
      }
      if (kind == 2)
        return reader.ReadChars(count);
      // Passing true makes Type.GetType throw when the name cannot be resolved, rather than return
      // null.
      Array array = Array.CreateInstance(Type.GetType(typeName, true), count);
      EmbeddedResource.ResourceStore.FillArray(kind, array, count, reader);
      return array;
    }

    private static void FillArray(byte kind, Array array, int count, BinaryReader reader)
    {
      for (int index = 0; index < count; ++index)
      {
        object value;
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
        // Each boxed value must be storable in the element type named by the type name, or
        // SetValue throws.
        array.SetValue(value, index);
      }
    }
  }

  private delegate string StringGetter();
}
