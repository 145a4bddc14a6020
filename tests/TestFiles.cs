using System;
using System.IO;
using ALNORIA.Helpers;
using Xunit;

// The stand-in's bus file is named by one environment variable, and the windows share one UI thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ALNORIA.Tests
{
    /// <summary>
    /// Bus files for the stand-in (stubs/) and firmware files, as the tests write them.
    /// </summary>
    static class TestFiles
    {
        /// <summary>
        /// Device 1 and 3 take the firmware of Firmware(.., 1, 1, 3); device 3 has one flash page
        /// only. Device 2 has another compatible id, device 4 answers in the legacy layout.
        /// </summary>
        public const string Bus =
            "programmer AL000001 0x1011 ALNORIA-Programmer\n" +
            "device 284410 2 5 1 0 7 3 1 0 0 0 0 0 0 0\n" +
            "device 284410 3 5 2 4 2 9 0 1 1 0 1 0 1 0\n" +
            "device 284410 3 4 1 2 0 1 0 0 0 1 0 1 0 0 1\n" +
            "device 284410 1 3 7 6 5 2 1 1 0 0 1 1 0 1\n" +
            "programmer AL000002 0x1012 ALNORIA-Analyzer\n" +
            "programmer FT9XK2L1 0x2021 USB Serial Converter\n";

        public static string UseBus(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), "alnoria-tests.bus");
            File.WriteAllText(path, text);
            Environment.SetEnvironmentVariable("ALNORIA_BUS_FILE", path);
            return path;
        }

        /// <summary>
        /// A firmware file of product 284410, version 7, whose payload ends with the big-endian
        /// CRC-32 of all bytes before it, so that the CRC over the whole file is 0.
        /// </summary>
        public static byte[] Firmware(int dataLength, byte compatibleId, byte lowest, byte highest, int format = 1, int sizeError = 0)
        {
            var file = new byte[32 + dataLength + 4];
            BitConverter.GetBytes(format).CopyTo(file, 4);
            BitConverter.GetBytes(dataLength + 4 + sizeError).CopyTo(file, 8);
            BitConverter.GetBytes(284410).CopyTo(file, 12);
            file[15] = compatibleId;
            file[16] = 7;
            file[17] = lowest;
            file[18] = highest;
            for (int i = 0; i < dataLength; i++)
            {
                file[32 + i] = (byte)(i * 7);
            }
            uint crc = Crc32.Calculate(file, 0, file.Length - 4);
            for (int i = 0; i < 4; i++)
            {
                file[file.Length - 4 + i] = (byte)(crc >> (24 - 8 * i));
            }
            return file;
        }

        public static string WriteFile(byte[] contents)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, contents);
            return path;
        }
    }
}
