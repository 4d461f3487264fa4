// Stand-in for the xNet library's proxy clients (xNet is not served by any package registry):
// the members the project calls. Parse reads "scheme://[user:password@]host:port".
using System;

namespace xNet
{
    public enum ProxyType { Http, Socks4, Socks4a, Socks5 }

    public abstract class ProxyClient
    {
        protected ProxyClient(ProxyType type, string host, int port) { Type = type; Host = host; Port = port; }

        public ProxyType Type { get; }
        public string Host { get; }
        public int Port { get; }
        public string Username { get; set; }
        public string Password { get; set; }

        public static ProxyClient Parse(string proxyAddress)
        {
            var uri = new Uri(proxyAddress.Contains("://") ? proxyAddress : "http://" + proxyAddress);
            ProxyClient proxy;
            switch (uri.Scheme.ToLowerInvariant())
            {
                case "http": case "https": proxy = new HttpProxyClient(uri.Host, uri.Port); break;
                case "socks4": proxy = new Socks4ProxyClient(uri.Host, uri.Port); break;
                case "socks4a": proxy = new Socks4AProxyClient(uri.Host, uri.Port); break;
                case "socks5": proxy = new Socks5ProxyClient(uri.Host, uri.Port); break;
                default: throw new FormatException("Unknown proxy type: " + uri.Scheme);
            }
            var userInfo = uri.UserInfo.Split(new[] { ':' }, 2);
            if (userInfo.Length == 2)
            {
                proxy.Username = Uri.UnescapeDataString(userInfo[0]);
                proxy.Password = Uri.UnescapeDataString(userInfo[1]);
            }
            return proxy;
        }

        public override string ToString() => Host + ":" + Port;
    }

    public class HttpProxyClient : ProxyClient { public HttpProxyClient(string host, int port) : base(ProxyType.Http, host, port) { } }
    public class Socks4ProxyClient : ProxyClient { public Socks4ProxyClient(string host, int port) : base(ProxyType.Socks4, host, port) { } }
    public class Socks4AProxyClient : ProxyClient { public Socks4AProxyClient(string host, int port) : base(ProxyType.Socks4a, host, port) { } }
    public class Socks5ProxyClient : ProxyClient { public Socks5ProxyClient(string host, int port) : base(ProxyType.Socks5, host, port) { } }
}
