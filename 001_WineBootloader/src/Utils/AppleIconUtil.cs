/*
 * Writes icon images into an icns container on a seekable stream. The 8-byte file header and each
 * entry's 8-byte header are first written with zero length placeholders, and then the PNG data is
 * appended. UpdateSize then seeks back to patch each length in big-endian and restores the
 * position. The total length is patched last.
 */
using System;
using System.Collections.Generic;
using System.Drawing.IconLib;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace WineBootloader.Utils;

// https://en.wikipedia.org/wiki/Apple_Icon_Image_format
internal class AppleIconUtil
{
    public static void Convert(IEnumerable<IconImage> appIcons, Stream output)
    {
        var outputStart = output.Position;

        // Write the main header
        const string type = "icns";
        // Zero is the same bytes in either byte order, and the real length is patched at the end.
        const int startSize = 0;

        output.Write(Encoding.ASCII.GetBytes(type));
        output.Write(BitConverter.GetBytes(startSize));

        foreach (var icon in appIcons)
        {
            var osType = GetOsType(icon.Size.Height);

            // https://en.wikipedia.org/wiki/Apple_Icon_Image_format#Icon_type
            if (osType != null && osType.Length == 4)
            {
                var dataStart = output.Position;

                output.Write(Encoding.ASCII.GetBytes(osType));

                var sizePosition = output.Position;

                output.Write(new byte[] { 0, 0, 0, 0 });

                // We write only alpha-channel (Transparent) icons because created Apps are template
                icon.Transparent.Save(output, ImageFormat.Png);

                // The entry size includes its own 8-byte header: a 1000-byte PNG gives 1008,
                // written as 00 00 03 F0.
                var size = (int)(output.Position - dataStart);

                UpdateSize(output, size, sizePosition);
            }
        }

        UpdateSize(output, (int)(output.Position - outputStart), outputStart + 4);
    }

    private static void UpdateSize(Stream stream, int size, long sizePosition)
    {
        var currentPosition = stream.Position;

        stream.Position = sizePosition;

        // Write "size" as big-endian
        stream.Write(new[] { (byte)((size >> 24) & 0xff), (byte)((size >> 16) & 0xff), (byte)((size >> 8) & 0xff), (byte)(size & 0xff) });

        // Restore the current position
        stream.Position = currentPosition;
    }

    /// <summary>
    /// Keyed by image height; other heights return null, and those images are left out.
    /// </summary>
    private static string? GetOsType(int size)
    {
        return size switch
        {
            32 => "ic11",
            128 => "ic07",
            256 => "ic08",
            _ => null
        };
    }
}
