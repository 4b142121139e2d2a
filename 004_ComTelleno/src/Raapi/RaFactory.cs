/*
 * Builds configured RA objects. Each GetRaCertManager call creates a new RaCertManagerImpl and
 * sets its account hash, either from an organization/unit pair or from a given hash; one overload
 * also registers an RA host and port. Each GetConnection call creates a new RaConnectionImpl from
 * host, port and timeout, or from a single URL. No instance is cached, so every call returns a
 * fresh object owned by the caller.
 */
using System;
using Com.Telleno.Raapi;
using Com.Telleno.Raapi.Implement;

namespace Com.Telleno.Raapi
{
    public class RaFactory
    {

        /// <summary>获得一个设置了指定 HashAccount 的 RaCertManager</summary>
        /// <param name="organization"></param>
        /// <param name="organizationUnit"></param>
        /// <returns> </returns>
        public static RaCertManager GetRaCertManager(string organization, string organizationUnit)
        {
            RaCertManagerImpl raCertManagerImpl = new RaCertManagerImpl();
            raCertManagerImpl.SetAccountHash(organization, organizationUnit);
            return raCertManagerImpl;
        }

        /// <summary>获得一个设置了指定 HashAccount 的 RaCertManager</summary>
        /// <param name="accountHash"></param>
        /// <returns> </returns>
        public static RaCertManager GetRaCertManager(string accountHash)
        {
            RaCertManagerImpl raCertManagerImpl = new RaCertManagerImpl();
            raCertManagerImpl.SetAccountHash(accountHash);
            return raCertManagerImpl;
        }

        /// <summary>获得一个设置了指定 HashAccount，以及RA地址的RaCertManager </summary>
        /// <param name="accountHash"></param>
        /// <param name="raHost"></param>
        /// <param name="raPort"></param>
        /// <returns> </returns>
        public static RaCertManager GetRaCertManager(string accountHash, string raHost, int raPort)
        {
            RaCertManagerImpl raCertManagerImpl = new RaCertManagerImpl();
            raCertManagerImpl.SetAccountHash(accountHash);
            // The account hash is set before the RA service is added. This overload is the only
            // one here that registers an RA address, so managers from the other two overloads
            // leave the factory with none added.
            raCertManagerImpl.AddRaService(raHost, raPort);
            return raCertManagerImpl;
        }

        /**
         * 获得RaApi通讯类
         */
        public static RaConnection GetConnection(String raHost, int raPort, int timeOut)
        {
            // Locks on the RaFactory Type object, so connection construction through either
            // overload is serialized across threads. That lock is also shared with any other code
            // that locks the same Type.
            lock (typeof(RaFactory))
            {
                return new RaConnectionImpl(raHost, raPort, timeOut);
            }
        }

        /**
         * 获得RaApi通讯类
         */
        public static RaConnection GetConnection(String icaUrl)
        {
            lock (typeof(RaFactory))
            {
                return new RaConnectionImpl(icaUrl);
            }
        }
    }
}
