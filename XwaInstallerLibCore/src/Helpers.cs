/*
 * Static helpers for splitting command lines and paths, comparing and copying data in 32 MiB
 * blocks, building text progress bars, formatting byte sizes and loading JSON. StreamsEqual and
 * CopyStream both read into the same two static buffers rather than allocating on each call.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace XwaInstallerLibCore
{
    static class Helpers
    {
        /// <summary>
        /// 32 MiB: the block size for the stream routines and the length of both shared buffers.
        /// </summary>
        public const int BufferSize = 33554432;

        /// <summary>
        /// Matches either a double-quoted run, in which a doubled quote stands for one quote, or a
        /// run of non-space characters.
        /// </summary>
        private static readonly Regex _parseLineRegex = new Regex(
            @"\""(\""\""|[^\""])+\""|\S+",
            RegexOptions.ExplicitCapture);
        private static readonly char[] _pathSeparators = new[]
        {
            Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar
        };

        private static readonly byte[] _b1 = new byte[BufferSize];
        private static readonly byte[] _b2 = new byte[BufferSize];
        public static string[] ParseLine(string line)
        {
            // E.g. copy "a ""b""" c yields copy, a "b", c: quoted tokens lose their outer quotes,
            // and doubled quotes collapse to one.
            return _parseLineRegex.Matches(line).Cast<Match>().Select(m => m.Value)
                .Select(m => m.StartsWith("\"") ? m.Substring(1, m.Length - 2).Replace("\"\"", "\"") : m).ToArray();
        }

        public static Tuple<string, string> SplitPath(string path)
        {
            // Empty segments from repeated or leading separators are dropped. E.g. "a/b//c" gives
            // ("a", "b\c") with the Windows separator; a single segment gives an empty first part.
            string[] pathParts = path.Split(_pathSeparators, StringSplitOptions.RemoveEmptyEntries);
            string firstPart, otherParts;

            if (pathParts.Length == 1)
            {
                firstPart = string.Empty;
                otherParts = pathParts[0];
            }
            else
            {
                firstPart = pathParts[0];
                otherParts = string.Join(Path.DirectorySeparatorChar.ToString(), pathParts.Skip(1));
            }

            return Tuple.Create(firstPart, otherParts);
        }

        public static bool ArraysEqual(byte[] a1, byte[] a2, int length = 0)
        {
            // Arrays of different lengths are never equal; a length of 0 means the whole array is
            // compared.
            if (a1.Length != a2.Length)
            {
                return false;
            }

            if (length == 0)
            {
                length = a1.Length;
            }

            if (a1.Length < length || a2.Length < length)
            {
                return false;
            }

            // Chunks are checked in parallel; a mismatch calls Stop, so the loop reports itself
            // incomplete and the result is false.
            if (!Parallel.ForEach(
                Partitioner.Create(0, length), (chunk, state) =>
                {
                    for (int i = chunk.Item1; i < chunk.Item2; i++)
                    {
                        if (a1[i] != a2[i])
                        {
                            state.Stop();
                        }
                    }
                }).IsCompleted)
            {
                return false;
            }

            return true;
        }

        public static bool StreamsEqual(Stream a1, Stream a2, Action<long> progress = null)
        {
            long offset = 0;
            int l1;
            do
            {
                l1 = a1.Read(_b1, 0, BufferSize);
                int l2 = a2.Read(_b2, 0, BufferSize);
                // The streams are equal only when both end on the same read; progress receives the
                // offset of each block's start.
                if (l1 == 0 && l2 == 0)
                {
                    return true;
                }
                if (l1 != l2)
                {
                    return false;
                }
                if (progress != null)
                {
                    progress.Invoke(offset);
                }
                offset += l1;
            }
            while (ArraysEqual(_b1, _b2, l1));

            return false;
        }
        public static void CopyStream(Stream source, Stream destination, Action<long> progress = null)
        {
            long offset = 0;
            while (true)
            {
                // Copies block by block until Read returns 0; as in StreamsEqual, progress
                // receives the offset before the block's length is added.
                int l = source.Read(_b1, 0, BufferSize);
                if (l == 0)
                {
                    break;
                }
                destination.Write(_b1, 0, l);
                if (progress != null)
                {
                    progress.Invoke(offset);
                }
                offset += l;
            }
        }

        public static int Search(byte[] src, byte[] pattern)
        {
            int maxFirstCharSlot = src.Length - pattern.Length + 1;
            int j;
            for (int i = 0; i < maxFirstCharSlot; i++)
            {
                if (src[i] != pattern[0])
                {
                    continue;
                }

                // Each position whose first byte matches is checked from the pattern's last byte
                // backward, and j reaching 0 means the rest matched. E.g. src 1,2,3,2,3 with
                // pattern 2,3 returns 1.
                for (j = pattern.Length - 1; j >= 1 && src[i + j] == pattern[j]; j--) ;
                if (j == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        public static string CreatePercentString(int position, int count, int length)
        {
            var sb = new StringBuilder();

            // Integer division rounds down. E.g. position 3, count 10, length 20 gives 6 '=' and
            // 14 '_', then " 30.0 % [3/10]".
            int leftLength = position * length / count;
            _ = sb.Append('=', leftLength);
            _ = sb.Append('_', length - leftLength);
            _ = sb.Append(string.Format(" {0:F1} %", position * 100f / count));
            _ = sb.Append(string.Format(" [{0}/{1}]", position, count));

            return sb.ToString();
        }

        public static string StrFormatByteSize(long filesize)
        {
            var sb = new StringBuilder(11);
            // The builder's 11-character capacity is passed as the buffer size, and
            // NativeMethods.StrFormatByteSize fills the builder.
            _ = NativeMethods.StrFormatByteSize(filesize, sb, sb.Capacity);
            return sb.ToString();
        }

        public static T ReadJsonFile<T>(string path)
        {
            // Reads the whole file and registers EnumJsonConverter, so SetupRequirementMethod
            // values are read from their names.
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path),
                new EnumJsonConverter<SetupRequirementMethod>());
        }
    }
}
