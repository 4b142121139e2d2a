/*
 * Holds the result of a paged query: the row total, the page size, the returned rows or a single
 * object, and the page count and row count derived from them.
 */
using System.Collections.Generic;
using log4net;

namespace Com.Telleno.Raapi.Result
{
    public class QueryResult : SqlResult
    {
        private int resultsCount;	 
        private int total;			 
        private int pageSize;		 
        private object result;		 
        private System.Collections.ICollection results;

        /// <summary>
        /// The page count is the number of pages needed to hold Total rows at PageSize rows per
        /// page.
        /// </summary>
        public int PageCount
        {
            get
            {
                // A page size of zero or less gives 0. Otherwise a total not above the page size
                // gives 1, including a total of 0.
                if (pageSize > 0)
                {
                    // For example, total 25 and pageSize 10 give mod 2.5 and div 2, so the result
                    // is 3. Total 20 gives mod 2.0, equal to div, so the result is 2.
                    if (total > pageSize)
                    {
                        double mod = (double)total / (double)pageSize;
                        int div = total / pageSize;
                        if (mod > div)
                            return div = div + 1;
                        else
                            return div;
                    }
                    else
                        return 1;
                }
                else 
                    return 0;
            }
        }
        public int ResultsCount
        {
            get
            {
                // When a Results collection is set its live Count wins. Otherwise the stored
                // resultsCount field is returned.
                if (results != null)
                    return results.Count;
                else
                    return resultsCount;
            }
        }
         

        public System.Collections.ICollection Results
        {
            set { results = value; }
            get { return results; }
        }
        public int Total
        {
            set { total = value; }
            get { return total; }
        }

        public object Result
        {
            set { result = value; }
            get { return result; }
        }

        public int PageSize
        {
            // PageSize is write-only and is read only by PageCount.
            set { pageSize = value; }
        }
    }
}
