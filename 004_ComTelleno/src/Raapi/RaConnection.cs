/*
 * Connection to an RA server: two Request overloads take name-value input, fill outputs the caller
 * supplies and return a long; Close ends the connection.
 */
using System.Collections;
using System.Collections.Specialized;
using Com.Telleno.Raapi.Info;


namespace Com.Telleno.Raapi
{
    /// <summary>
    /// 与RA服务器的连接
    /// </summary>
    public interface RaConnection
    {
        long Request(NameValueCollection inp, NameValueCollection outp);

        long Request(NameValueCollection inp, ArrayList outp, PipeInteger total, NameValueCollection sqlOut);

        void Close();
    }
}
