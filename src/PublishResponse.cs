/*
 * Deserialized publish reply: matching JSON keys fill the inherited request fields, plus the
 * outcome and endpoint count.
 */
using System.Diagnostics;

namespace Solteria.Servicebook.Publisher
{
    [DebuggerDisplay("success={success}, error={error}, message={message}")]
    public class PublishResponse : PublishPayload
    {
        public bool success { get; set; }
        public string error { get; set; }

        public int endpoint_count { get; set; }
    }
}
