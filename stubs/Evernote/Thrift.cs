// Stand-in for the Thrift transport and protocol types bundled with the Evernote SDK (not served
// here): they only carry the service address to the clients in Evernote.cs; nothing is sent.
using System;

namespace Thrift.Transport
{
    public abstract class TTransport
    {
    }

    public class THttpClient : TTransport
    {
        public THttpClient(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
    }

    public class TTransportException : Exception
    {
    }
}

namespace Thrift.Protocol
{
    using Thrift.Transport;

    public abstract class TProtocol
    {
        protected TProtocol(TTransport transport)
        {
            Transport = transport;
        }

        public TTransport Transport { get; }
    }

    public class TBinaryProtocol : TProtocol
    {
        public TBinaryProtocol(TTransport transport) : base(transport)
        {
        }
    }
}
