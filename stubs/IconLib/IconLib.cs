// Stand-in for the IconLib library (namespace System.Drawing.IconLib), which no registry serves
// here: only the members the bootloader calls. MultiIcon reads the icon groups of a Windows
// executable or DLL (its PE resources) or of an .ico file; each image decodes from PNG or from a
// classic DIB with its AND mask.
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace System.Drawing.IconLib;

public class MultiIcon : IEnumerable<SingleIcon>
{
    private const int ResourceTypeIcon = 3;
    private const int ResourceTypeGroupIcon = 14;

    private readonly List<SingleIcon> m_icons = new();

    public void Load(string path)
    {
        var data = File.ReadAllBytes(path);
        m_icons.Clear();
        if (data.Length > 6 && BitConverter.ToUInt16(data, 0) == 0 && BitConverter.ToUInt16(data, 2) == 1)
            m_icons.Add(LoadIconFile(data));
        else if (data.Length > 0x40 && data[0] == 'M' && data[1] == 'Z')
            m_icons.AddRange(LoadExecutable(data));
        else
            throw new InvalidDataException($"{path} is neither an icon file nor an executable");
    }

    /// <summary>
    /// ICONDIR, then one 16-byte entry per image with its size and offset in the file.
    /// </summary>
    private static SingleIcon LoadIconFile(byte[] data)
    {
        var count = BitConverter.ToUInt16(data, 4);
        var images = Enumerable.Range(0, count).Select(i => 6 + i * 16).Select(entry =>
            new IconImage(Slice(data, BitConverter.ToInt32(data, entry + 12), BitConverter.ToInt32(data, entry + 8))));
        return new SingleIcon(images.ToList());
    }

    /// <summary>
    /// The RT_GROUP_ICON resources in directory order, each with the RT_ICON images it names.
    /// </summary>
    private static IEnumerable<SingleIcon> LoadExecutable(byte[] data)
    {
        var pe = BitConverter.ToInt32(data, 0x3C);
        if (BitConverter.ToUInt32(data, pe) != 0x4550)
            throw new InvalidDataException("No PE header");

        var sectionCount = BitConverter.ToUInt16(data, pe + 6);
        var optionalHeader = pe + 24;
        var optionalHeaderSize = BitConverter.ToUInt16(data, pe + 20);
        var directories = optionalHeader + (BitConverter.ToUInt16(data, optionalHeader) == 0x20b ? 112 : 96);
        var resourceRva = BitConverter.ToInt32(data, directories + 2 * 8);
        if (resourceRva == 0)
            yield break;

        var sections = Enumerable.Range(0, sectionCount).Select(i => optionalHeader + optionalHeaderSize + i * 40)
            .Select(s => (va: BitConverter.ToInt32(data, s + 12), size: Math.Max(BitConverter.ToInt32(data, s + 8), BitConverter.ToInt32(data, s + 16)), raw: BitConverter.ToInt32(data, s + 20)))
            .ToArray();
        int ToOffset(int rva)
        {
            var section = sections.First(s => rva >= s.va && rva < s.va + s.size);
            return rva - section.va + section.raw;
        }

        var root = ToOffset(resourceRva);

        // type -> (name -> first language's data)
        Dictionary<int, byte[]> ReadType(int type)
        {
            var resources = new Dictionary<int, byte[]>();
            var typeEntry = Entries(root).FirstOrDefault(e => e.id == type);
            if (typeEntry.offset == 0)
                return resources;
            foreach (var name in Entries(root + (typeEntry.offset & 0x7FFFFFFF)))
            {
                var language = Entries(root + (name.offset & 0x7FFFFFFF)).First();
                var dataEntry = root + language.offset;
                resources[name.id] = Slice(data, ToOffset(BitConverter.ToInt32(data, dataEntry)), BitConverter.ToInt32(data, dataEntry + 4));
            }
            return resources;
        }

        IEnumerable<(int id, int offset)> Entries(int directory)
        {
            var count = BitConverter.ToUInt16(data, directory + 12) + BitConverter.ToUInt16(data, directory + 14);
            return Enumerable.Range(0, count).Select(i => directory + 16 + i * 8)
                .Select(e => (BitConverter.ToInt32(data, e), BitConverter.ToInt32(data, e + 4)))
                .ToArray();
        }

        var icons = ReadType(ResourceTypeIcon);
        foreach (var group in ReadType(ResourceTypeGroupIcon).Values)
        {
            var count = BitConverter.ToUInt16(group, 4);
            yield return new SingleIcon(Enumerable.Range(0, count).Select(i => (int)BitConverter.ToUInt16(group, 6 + i * 14 + 12))
                .Where(icons.ContainsKey).Select(id => new IconImage(icons[id])).ToList());
        }
    }

    internal static byte[] Slice(byte[] data, int offset, int length)
    {
        var slice = new byte[length];
        Array.Copy(data, offset, slice, 0, length);
        return slice;
    }

    public IEnumerator<SingleIcon> GetEnumerator() => m_icons.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class SingleIcon : IEnumerable<IconImage>
{
    private readonly List<IconImage> m_images;

    internal SingleIcon(List<IconImage> images) => m_images = images;

    public IEnumerator<IconImage> GetEnumerator() => m_images.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class IconImage
{
    private static readonly byte[] PngSignature = { 0x89, (byte)'P', (byte)'N', (byte)'G' };

    internal IconImage(byte[] data)
    {
        if (data.Take(4).SequenceEqual(PngSignature))
        {
            Image = new Bitmap(new MemoryStream(data));
            Transparent = Image;
            PixelBitCount = Drawing.Image.GetPixelFormatSize(Image.PixelFormat);
        }
        else
        {
            (Image, Transparent, PixelBitCount) = DecodeDib(data);
        }
        Size = Image.Size;
        // Icons are drawn at screen resolution; new bitmaps have none here.
        if (Image.HorizontalResolution <= 0)
            Image.SetResolution(96, 96);
        if (Transparent.HorizontalResolution <= 0)
            Transparent.SetResolution(96, 96);
    }

    public Size Size { get; }

    public int PixelBitCount { get; }

    /// <summary>
    /// The colour image.
    /// </summary>
    public Bitmap Image { get; }

    /// <summary>
    /// The colour image with its transparency: the alpha channel, or else the AND mask.
    /// </summary>
    public Bitmap Transparent { get; }

    /// <summary>
    /// BITMAPINFOHEADER (the height counts the AND mask too), the palette, the colour rows and the
    /// AND mask rows, bottom-up, each row padded to 4 bytes.
    /// </summary>
    private static (Bitmap image, Bitmap transparent, int bitCount) DecodeDib(byte[] data)
    {
        var headerSize = BitConverter.ToInt32(data, 0);
        var width = BitConverter.ToInt32(data, 4);
        var height = BitConverter.ToInt32(data, 8) / 2;
        var bitCount = BitConverter.ToUInt16(data, 14);
        var colorsUsed = BitConverter.ToInt32(data, 32);
        var paletteSize = bitCount <= 8 ? (colorsUsed == 0 ? 1 << bitCount : colorsUsed) : 0;
        var pixels = headerSize + paletteSize * 4;
        var stride = (width * bitCount + 31) / 32 * 4;
        var mask = pixels + stride * height;
        var maskStride = (width + 31) / 32 * 4;

        var image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        var transparent = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        var hasAlpha = false;
        for (var y = 0; y < height; y++)
        {
            var row = pixels + (height - 1 - y) * stride;
            for (var x = 0; x < width; x++)
            {
                int argb;
                if (bitCount >= 24)
                {
                    var p = row + x * (bitCount / 8);
                    var alpha = bitCount == 32 ? data[p + 3] : 255;
                    hasAlpha |= bitCount == 32 && alpha != 0;
                    argb = alpha << 24 | data[p + 2] << 16 | data[p + 1] << 8 | data[p];
                }
                else
                {
                    var bit = x * bitCount;
                    var index = (data[row + bit / 8] >> (8 - bitCount - bit % 8)) & ((1 << bitCount) - 1);
                    var c = headerSize + index * 4;
                    argb = 255 << 24 | data[c + 2] << 16 | data[c + 1] << 8 | data[c];
                }
                image.SetPixel(x, y, Color.FromArgb(argb));
            }
        }

        for (var y = 0; y < height; y++)
        {
            var maskRow = mask + (height - 1 - y) * maskStride;
            for (var x = 0; x < width; x++)
            {
                var color = image.GetPixel(x, y);
                var masked = mask + maskStride * height <= data.Length && (data[maskRow + x / 8] & (0x80 >> (x % 8))) != 0;
                transparent.SetPixel(x, y, hasAlpha ? color : Color.FromArgb(masked ? 0 : 255, color));
            }
        }

        return (image, transparent, bitCount);
    }
}
