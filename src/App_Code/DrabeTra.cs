/*
 * Gives pages the site's root URL, alert scripts written straight into the current response, and a
 * SQL Server helper that opens one connection per instance on first use and runs text commands on
 * it until Close is called.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace DrabeTra
{
    public class DrabeTra_CMS
    {
        /// <summary>
        /// Resolves to the application root with a trailing slash, such as /app/.
        /// </summary>
        public string Hope_SitUrl = VirtualPathUtility.ToAbsolute("~/");
    }

    public class DrabeTra_fc
    {
        public static void Show_Msg(string msg)
        {
            HttpContext.Current.Response.Write("<script>alert('" + msg + "');</script>");
        }

        public static void Show_Msg(string msg, string url)
        {
            HttpContext.Current.Response.Write("<script>alert('" + msg + "');location.href='" + url + "';</script>");
        }
    }

    public class YX_sql
    {
        private SqlConnection conn = new SqlConnection(ConfigurationManager.AppSettings["YXPath"]);

        private SqlCommand Command(string sql)
        {
            if (conn.State != ConnectionState.Open)
            {
                // Reopening here lets Close be called between commands on the same instance.
                conn.Open();
            }
            return new SqlCommand(sql, conn);
        }

        public int YX_Execint(string sql)
        {
            // A query that returns no rows gives null, which converts to 0.
            return Convert.ToInt32(Command(sql).ExecuteScalar());
        }

        public void Executesql(string sql)
        {
            Command(sql).ExecuteNonQuery();
        }

        public SqlDataReader Re_dr(string sql)
        {
            return Command(sql).ExecuteReader();
        }

        public void Close()
        {
            conn.Close();
        }
    }
}
