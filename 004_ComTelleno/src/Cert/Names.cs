/*
 * Maps each attribute key of a distinguished name to an ArrayList of its values, as
 * ParseDistinguishName in CertUtils fills it.
 */
namespace Com.Telleno.Cert
{
    public class Names : System.Collections.Hashtable
    {
        public string GetItem(string name)
        {
            System.Collections.ArrayList items = (System.Collections.ArrayList)this[name];

            if (null == items)
            {
                return null;
            }
            else
            {
                // Only the first stored value is returned. ParseDistinguishName never stores an
                // empty list, so index 0 exists for every key it adds.
                return (string)items[0];
            }
        }

        public System.Collections.ArrayList GetItems(string name)
        {
            return (System.Collections.ArrayList)this[name];
        }
    }
}
