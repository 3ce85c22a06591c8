using System;
using System.Collections.Generic;

namespace Miveno.Chatbots.Team.Core
{
    /// <summary>
    /// Cuts audio into network-sized chunks, in order; the last one may be shorter.
    /// </summary>
    public static class AudioChunker
    {
        public static List<byte[]> Split(byte[] data, int chunkSize)
        {
            var chunks = new List<byte[]>();
            for (int offset = 0; offset < data.Length; offset += chunkSize)
            {
                var chunk = new byte[Math.Min(chunkSize, data.Length - offset)];
                Buffer.BlockCopy(data, offset, chunk, 0, chunk.Length);
                chunks.Add(chunk);
            }
            return chunks;
        }
    }
}
