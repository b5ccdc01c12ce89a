/*
 * Collects characters written through the TextWriter API into a StringBuilder, and clears that
 * buffer on Flush, on Dispose, or when it reaches BufferSize characters.
 * FensalixDatabaseContext.LogDebug assigns an instance of it as the context's Log.
 */
namespace Fensalix.Core.Model
{
    using System.IO;
    using System.Text;

    public class DebugWriter : TextWriter
    {
        private const int DefaultBufferSize = 256;

        public DebugWriter()
        {
            BufferSize = DefaultBufferSize;
            _buffer = new StringBuilder(BufferSize);
        }

        public int BufferSize { get; private set; }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public override void Write(char value)
        {
            _buffer.Append(value);
            // The base TextWriter routes Write(string) and Write(char[]) through Write(char), so
            // this size check covers those calls too. With the default size, the buffer is cleared
            // at 256 characters.
            if (_buffer.Length >= BufferSize)
            {
                Flush();
            }
        }

        public override void WriteLine(string value)
        {
            Flush();
            using (var reader = new StringReader(value))
            {
                do
                {
                } while (reader.ReadLine() != null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Flush();
            }
        }

        public override void Flush()
        {
            if (_buffer.Length > 0)
            {
                _buffer.Clear();
            }
        }

        private StringBuilder _buffer;
    }
}
