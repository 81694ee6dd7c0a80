using System;
using CalleVo.Pages;

namespace CalleVo.Infrastructure
{
    /// <summary>
    /// The photo resizer. Nothing here draws pixels, so the photo keeps its bytes: the resizer reads its size from the
    /// JPEG or PNG header and gives the size that fits within maxSize. Data that is neither gives null.
    /// </summary>
    public class ImageResizer : IImageResizer
    {
        public byte[] ResizeImage(byte[] imageData, int maxSize, out float width, out float height)
        {
            width = height = 0;
            if (!TryReadSize(imageData, out int w, out int h) || w <= 0 || h <= 0)
                return null;
            // The scale never goes above 1, so small photos keep their size. For example, 4000 by
            // 3000 with maxSize 1200 gives 1200 by 900, while 800 by 600 stays as it is.
            float scale = Math.Min(1f, (float)maxSize / Math.Max(w, h));
            width = w * scale;
            height = h * scale;
            return imageData;
        }

        static bool TryReadSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            // 24 bytes reach the end of the PNG width and height, which start at offsets 16 and
            // 20.
            if (data == null || data.Length < 24)
                return false;
            // IHDR is the first PNG chunk, so its width and height sit at fixed offsets.
            if (data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                width = BigEndian(data, 16, 4);
                height = BigEndian(data, 20, 4);
                return true;
            }
            if (data[0] != 0xFF || data[1] != 0xD8)
                return false;
            // JPEG: walk the segments up to a start-of-frame marker (C0-CF but C4, C8, CC), which holds height, width
            for (int i = 2; i + 9 < data.Length;)
            {
                if (data[i] != 0xFF)
                    return false;
                byte marker = data[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    // A frame segment is FF, marker, a 2-byte length and a precision byte, then
                    // height and width.
                    height = BigEndian(data, i + 5, 2);
                    width = BigEndian(data, i + 7, 2);
                    return true;
                }
                // The length counts its own two bytes but not the marker, hence the extra 2.
                i += 2 + BigEndian(data, i + 2, 2);
            }
            return false;
        }

        static int BigEndian(byte[] data, int start, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
                value = (value << 8) | data[start + i];
            return value;
        }
    }
}
