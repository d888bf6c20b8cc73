/*
 * Supplies date helpers: January first of the current local year, and any date packed into one
 * sortable yyyyMMdd integer.
 */
using System;

namespace PersonalLibrary
{
    public class Common_Func
    {
        //--------- 取今年的第一天 ---------
        public DateTime Get_SchoolYear()
        {
            return new DateTime(DateTime.Now.Year, 1, 1);
        }
        //--------- 日期轉為 yyyyMMdd 整數 ---------
        public int Date_2_Int(DateTime dt)
        {
            // Month 3, day 5 adds 305 to the year times 10000.
            return dt.Year * 10000 + dt.Month * 100 + dt.Day;
        }
    }
}
