/*
 * Wraps a string as HTTP body content of type application/json, in UTF-8 unless another encoding
 * is passed.
 */
using System.Text;
using System.Net.Http;

namespace Players.Shared.Api
{
    public class JsonContent : StringContent
    {
        public JsonContent(string content) : base(content, Encoding.UTF8, "application/json"){}
        public JsonContent(string content, Encoding encoding) : base(content, encoding, "application/json"){}
    }
}
