/*
 * Holds one electronic voucher record as public fields and renders it as a single CSV line in a
 * fixed field order.
 */
using System;

namespace PriteLor.Ticket
{
    /// <summary>
    /// 电子券
    /// </summary>
    public class ticket
    {
        public string ticket_no;
        public string ticket_name;
        public string begin_time;
        public DateTime begin_date;
        public DateTime end_date;
        public string cash_amt;
        public string need_amt;
        public string describe;
        public int dsct_flag;
        public string dsct_rate;
        public string end_time;
        public int reuse;
        public int status;
        public string limit_week;

        /// <summary>
        /// csv行
        /// </summary>
        public override string ToString()
        {
            // This array order fixes the CSV column order; the two DateTime fields print as
            // yyyy-MM-dd HH:mm:ss via CsvLine.
            return TigerHandler.CsvLine(new object[] { ticket_no, ticket_name, begin_time, begin_date, end_date, cash_amt, need_amt, describe, dsct_flag, dsct_rate, end_time, reuse, status, limit_week });
        }
    }
}
