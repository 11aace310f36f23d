using NAudio.Wave;

namespace ValneRen
{
    /// <summary>
    /// Plays another WaveStream; while EnableLooping is on, reading past its end starts it again from
    /// the beginning.
    /// </summary>
    internal class LoopStream : WaveStream
    {
        private readonly WaveStream sourceStream;

        public LoopStream(WaveStream sourceStream)
        {
            this.sourceStream = sourceStream;
        }

        public bool EnableLooping { get; set; }

        public override WaveFormat WaveFormat => sourceStream.WaveFormat;

        public override long Length => sourceStream.Length;

        public override long Position
        {
            get => sourceStream.Position;
            set => sourceStream.Position = value;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int totalRead = 0;
            while (totalRead < count)
            {
                int read = sourceStream.Read(buffer, offset + totalRead, count - totalRead);
                if (read == 0)
                {
                    // An empty source would loop forever.
                    if (!EnableLooping || sourceStream.Position == 0) break;
                    sourceStream.Position = 0;
                }
                totalRead += read;
            }
            return totalRead;
        }
    }
}
