// Stand-in for the changed LitJson library the game uses: the writers that exporters write to.
// The JSON text itself (escaping, number format, indentation) is handed on to the LitJson package.
extern alias LitJsonPackage;

using System.Globalization;
using System.IO;
using PackageWriter = LitJsonPackage::LitJson.JsonWriter;

namespace LitJson
{
    public class JsonWriter
    {
        readonly PackageWriter inner;
        protected readonly TextWriter textWriter;

        public JsonWriter() : this(new StringWriter(CultureInfo.InvariantCulture))
        {
        }

        public JsonWriter(TextWriter writer)
        {
            textWriter = writer;
            inner = new PackageWriter(writer);
        }

        public bool PrettyPrint
        {
            get => inner.PrettyPrint;
            set => inner.PrettyPrint = value;
        }

        public void Write(bool value) => inner.Write(value);
        public void Write(int value) => inner.Write(value);
        public void Write(long value) => inner.Write(value);
        public void Write(ulong value) => inner.Write(value);
        public void Write(float value) => inner.Write(value);
        public void Write(double value) => inner.Write(value);
        public void Write(decimal value) => inner.Write(value);
        public void Write(string value) => inner.Write(value);

        public void WritePropertyName(string name) => inner.WritePropertyName(name);
        public void WriteObjectStart() => inner.WriteObjectStart();
        public void WriteObjectEnd() => inner.WriteObjectEnd();
        public void WriteArrayStart() => inner.WriteArrayStart();
        public void WriteArrayEnd() => inner.WriteArrayEnd();

        public override string ToString() => textWriter.ToString();
    }

    /// <summary>
    /// The writer the game's stream exporters write to. forceLine ends the line after a closing
    /// bracket in compact output, so that large saves stay readable line by line.
    /// </summary>
    public class JsonStreamWriter : JsonWriter
    {
        public JsonStreamWriter()
        {
        }

        public JsonStreamWriter(TextWriter writer) : base(writer)
        {
        }

        public void WriteObjectEnd(bool forceLine)
        {
            WriteObjectEnd();
            if (forceLine && !PrettyPrint)
                textWriter.Write('\n');
        }

        public void WriteArrayEnd(bool forceLine)
        {
            WriteArrayEnd();
            if (forceLine && !PrettyPrint)
                textWriter.Write('\n');
        }
    }
}
