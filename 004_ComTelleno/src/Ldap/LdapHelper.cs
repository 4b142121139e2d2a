using Novell.Directory.Ldap;
using System;

using log4net;
using Com.Telleno.Util;

namespace Com.Telleno.Ldap
{
    public class LdapHelper
    {
        private static ILog log = LogManager.GetLogger(typeof(LdapHelper));

        public LdapHelper()
        {
        }

        public LdapAttribute GetEntryAttribute(String ldapUrl, String attrName)
        {
            //取出条目的DN
            String entryDN = RegexUtils.ExceptMatches(ldapUrl, @"^ldap://.*/");
            log.Debug("Entry DN=[" + entryDN + "]");

            //取出除了DN的Ldap Url
            String tmp = RegexUtils.ExceptMatches(ldapUrl, @"^ldap://|/.*");

            //取出Ldap的user和pass
            String user = null;
            String pass = null; 

            //取出Ldap的IP Address与Port
            String serverIp = null;
            String serverPort = "389";
            int port = 389;
            
            // IndexOf > 0, so an '@' at position 0 is treated as no credentials.
            if (tmp.IndexOf("@") > 0)
            {
                //去掉最后一个@及其后面的内容，剩下user:pass
                String credentialInfo = RegexUtils.ReplaceLast(tmp, @"@[^@]*", "");
                log.Debug("Ldap Credentials=[******]");

                //取出user
                user = RegexUtils.ExceptMatches(credentialInfo, @":.*");
                log.Debug("Ldap User=[" + user + "]");

                //取出pass
                pass = RegexUtils.ExceptMatches(credentialInfo, @"^" + user + @":");
                log.Debug("Ldap Password=[******]");

                //取出server地址IP/Port
                String serverAddress = RegexUtils.ExceptMatches(tmp, @".*@");
                log.Debug("Ldap Server Url=[ldap://" + serverAddress + "]");
                // Host and port are split at the colon; without a colon the whole text is the host
                // and 389 stays.
                if (serverAddress.IndexOf(":") > 0)
                {
                    serverIp = RegexUtils.ExceptMatches(serverAddress, @":.*");
                    log.Debug("Ldap Server IP=[" + serverIp + "]");

                    serverPort = RegexUtils.ExceptMatches(serverAddress, @".*:");
                    // Int32.Parse runs before the try block, so a non-numeric port throws to the
                    // caller instead of returning null.
                    port = Int32.Parse(serverPort);
                    log.Debug("Ldap Server Port=[" + port + "]");
                }
                else
                {
                    serverIp = serverAddress;
                    log.Debug("Ldap Server IP=[" + serverIp + "]");
                    log.Debug("Ldap Server Port=[" + port + "]");
                }
            }
            else
            {
                log.Debug("Ldap User=[" + user + "]");

                log.Debug("Ldap Password=[" + pass + "]");

                //取出server地址IP/Port 
                log.Debug("Ldap Server Url=[ldap://" + tmp + "]");
                if (tmp.IndexOf(":") > 0)
                {
                    serverIp = RegexUtils.ExceptMatches(tmp, @":.*");
                    log.Debug("Ldap Server IP=[" + serverIp + "]");

                    serverPort = RegexUtils.ExceptMatches(tmp, @".*:");
                    port = Int32.Parse(serverPort);
                    log.Debug("Ldap Server Port=[" + port + "]");
                }
                else
                {
                    serverIp = tmp;
                    log.Debug("Ldap Server IP=[" + serverIp + "]");
                    log.Debug("Ldap Server Port=[" + port + "]");
                }
            }

            LdapConnection conn = new LdapConnection();
            LdapAttribute attr = null;

            try
            {
                // With no credentials, user and pass remain null for Bind.
                conn.Connect(serverIp, port);
                conn.Bind(user, pass);
                LdapSearchResults searchs = 
                    conn.Search(entryDN, LdapConnection.SCOPE_BASE, "objectClass=*", null, false);
                
                if(searchs.hasMore())
                {
                    LdapEntry rs = searchs.next();
                    attr = rs.getAttribute(attrName);
                }
                else
                {
                    log.Info("找不到节点[" + entryDN + "]");
                    return null;
                }

            }
            catch (LdapException e)
            {
                log.Warn(e);
                return null;
            }
            finally
            {
                // Runs on every exit path, including the early returns.
                if(conn!=null)  conn.Disconnect();
            }
            return attr;
        }

        public byte[] GetEntryBinaryAttr(String ldapUrl, String attrName) {
            LdapAttribute attr = GetEntryAttribute(ldapUrl, attrName);
            if (attr == null) return null;
            // Converts signed to unsigned bytes. -1 + 256 = 255. 5 + 256 = 261, which the
            // unchecked default cast truncates back to 5.
            sbyte[] sb = attr.ByteValue;
            byte[] bb = new byte[sb.Length];
            for (int i = 0; i < sb.Length; i++)
            {
                bb[i] = (byte)(sb[i] + 256);
            }
            return bb;
        }

        public String GetEntryStringAttr(String ldapUrl, String attrName)
        {
            LdapAttribute attr = GetEntryAttribute(ldapUrl, attrName);
            if (attr == null) return null;
            return attr.StringValue;
        }
    }
}
