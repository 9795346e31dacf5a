/*
 * Takes an env, an sn and a message from the command line, publishes them through PublishService
 * and prints the reply's success, error and endpoint count.
 */
using System;
using Solteria.Servicebook.Publisher;

namespace Publish
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Any other argument count only prints usage.
            if (args.Length != 3)
            {
                Console.WriteLine("Usage: Publish.exe ENV SN MESSAGE");
                return;
            }
            var reply = new PublishService().Publish(args[0], args[1], args[2]);
            Console.WriteLine("success={0}, error={1}, endpoint_count={2}", reply.success, reply.error, reply.endpoint_count);
        }
    }
}
