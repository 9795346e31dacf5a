/*
 * Carries the three values sent to the publish function; the lower-case property names become the
 * JSON keys when serialized with default settings.
 */
namespace Solteria.Servicebook.Publisher
{
    public class PublishPayload
    {
        public string env { get; set; }
        public string sn { get; set; }
        public string message { get; set; }

        public PublishPayload()
        {
        }

        public PublishPayload(string env, string sn, string message)
            : this()
        {
            this.env = env;
            this.sn = sn;
            this.message = message;
        }
    }
}
