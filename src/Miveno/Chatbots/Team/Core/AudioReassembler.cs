using System.Collections.Generic;
using System.IO;

namespace Miveno.Chatbots.Team.Core
{
    /// <summary>
    /// Collects the chunks of each turn's audio, in any order, until all of them are in.
    /// </summary>
    public class AudioReassembler
    {
        private readonly Dictionary<int, byte[][]> _turns = new Dictionary<int, byte[][]>();

        /// <summary>
        /// Stores one chunk; true once all <paramref name="count"/> chunks of the turn are in.
        /// </summary>
        public bool Add(int turnId, int index, int count, byte[] chunk)
        {
            if (!_turns.TryGetValue(turnId, out var chunks))
            {
                chunks = new byte[count][];
                _turns[turnId] = chunks;
            }
            chunks[index] = chunk;
            return IsComplete(chunks);
        }

        /// <summary>
        /// The joined bytes of a complete turn, which is then forgotten; null while incomplete.
        /// </summary>
        public byte[] TryTake(int turnId)
        {
            if (!_turns.TryGetValue(turnId, out var chunks) || !IsComplete(chunks))
            {
                return null;
            }

            _turns.Remove(turnId);
            using var joined = new MemoryStream();
            foreach (var chunk in chunks)
            {
                joined.Write(chunk, 0, chunk.Length);
            }
            return joined.ToArray();
        }

        public void Forget(int turnId)
        {
            _turns.Remove(turnId);
        }

        public void Clear()
        {
            _turns.Clear();
        }

        private static bool IsComplete(byte[][] chunks)
        {
            foreach (var chunk in chunks)
            {
                if (chunk == null) return false;
            }
            return true;
        }
    }
}
