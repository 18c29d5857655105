/*
 * Runs a one-time database upgrade page. On first load, if the stored edition matches 2.4, it
 * ensures yx_webinfo has a varchar(20) yx_edition column and sets it to the new edition. Otherwise
 * it hides the upgrade button and shows a message. Clicking the button runs two SQL scripts from
 * the DataBaseUpdate folder, the first with the application path substituted in, and then reports
 * the edition read back.
 */
using System;
using DrabeTra;
using System.Data.SqlClient;
using System.Configuration;
using System.IO;
using System.Text;

public partial class index : System.Web.UI.Page
{
    private DrabeTra.DrabeTra_CMS cms = new DrabeTra.DrabeTra_CMS();
    protected void Page_Load(object sender, EventArgs e)
    {
        // Postbacks skip the check because the first load already overwrote the edition, so
        // getsysedition1 would now return 0 and the else branch would hide the button the user
        // just clicked.
        if (IsPostBack)
        {
            return;
        }
        if (getsysedition1() ==1)
        {          

            YX_sql cxsql = new YX_sql();

            string sqlstr = "select 1 from syscolumns where id=object_id('yx_webinfo') and name='yx_edition'";
            // The probe returns 1 only when the column exists. Any other result is treated as
            // absent, so the column is added; otherwise the existing column is widened to
            // varchar(20).
            if (cxsql.YX_Execint(sqlstr) != 1)
            {
                sqlstr = "Alter table yx_webinfo add yx_edition varchar (20) default 'DorvaVoV3.0'";
                cxsql.Executesql(sqlstr);
            }
            else
            {
                sqlstr = "Alter table yx_webinfo alter column yx_edition varchar (20)";
                cxsql.Executesql(sqlstr);
            }

            // Overwrites the edition in every row, so after this a reload no longer matches
            // '%2.4%'.
            sqlstr = "update yx_webinfo set yx_edition='DorvaVoV3.0'";
            cxsql.Executesql(sqlstr);
            cxsql.Close();
        }
        else
        {
            Button1.Visible = false;
            DrabeTra_fc.Show_Msg("对不起，升级包不支持此版本的升级，请与示例科技技术客服联系！电话：000-00000000。");
        }
    }

    /// <summary>
    /// Returns 1 when any row's edition contains 2.4 (for example 'V2.4' gives 1 and '3.0' gives
    /// 0), else 0. The reader is closed before the connection.
    /// </summary>
    public int getsysedition1()
    {
        int k = 0;

        string sqlstr = "select top 1 yx_edition from yx_webinfo where yx_edition like '%2.4%'";
        YX_sql cxsql = new YX_sql();
        SqlDataReader dr = cxsql.Re_dr(sqlstr);
        if (dr.Read())
        {           
             k = 1;
        }
        dr.Close();
        cxsql.Close();
        return k;
    }

    /// <summary>
    /// Returns the first row's edition, or an empty string when the table has no rows.
    /// </summary>
    public static string getsysedition()
    {
        string sqlstr = "select top 1 yx_edition from yx_webinfo";
        string edition ="";
        YX_sql cxsql = new YX_sql();
        SqlDataReader dr = cxsql.Re_dr(sqlstr);
        if (dr.Read())
        {           
            edition =dr[0].ToString();
        }
        dr.Close();
        cxsql.Close();
        return edition;
    }

    protected void Button1_Click(object sender, EventArgs e)
    {
        // The && short-circuits, so the template script runs only if the table script succeeded.
        if (updatetable()==true && UpdateTemplet() == true)
        {
            DrabeTra_fc.Show_Msg("恭喜，你的系统已成功升级到"+getsysedition()+"版本 ！", cms.Hope_SitUrl + "default.aspx");
        }
        else
        {
            DrabeTra_fc.Show_Msg("对不起，升级失败，请与示例科技技术客服联系！电话：000-00000000。");

        }
       
    }

    protected bool updatetable()
    {
        StringBuilder s = new StringBuilder();
        try
        {
            // Encoding.Default reads the script file in the server's ANSI code page.
            using (StreamReader sr = new StreamReader(Server.MapPath("DataBaseUpdate\\v3.0.txt"), System.Text.Encoding.Default))
            {
                s.Append(sr.ReadToEnd());
                sr.Close();
            }
            using (SqlConnection conn = new SqlConnection(System.Configuration.ConfigurationSettings.AppSettings["YXPath"]))
            {
                conn.Open();
                // The script text is a format string: each {0} becomes the application path. Any
                // literal braces in it must be doubled, or Format throws and the catch reports
                // failure.
                SqlCommand cmd = new SqlCommand(string.Format(s.ToString(), GetAppPath(System.Web.HttpContext.Current)), conn);
                cmd.ExecuteNonQuery();
                conn.Close();
                return true;
            }
        }
        catch (Exception eee)
        {
            // The 1 or 2 prefix tells which of the two scripts failed.
            Response.Write("1."+eee.ToString());
            return false;
        }
    }

    private  bool UpdateTemplet()
    {
        StringBuilder s = new StringBuilder();
        try
        {
            using (StreamReader sr = new StreamReader(Server.MapPath("DataBaseUpdate\\templet.sql"), System.Text.Encoding.Default))
            {
                s.Append(sr.ReadToEnd());
                sr.Close();
            }
            using (SqlConnection conn = new SqlConnection(System.Configuration.ConfigurationSettings.AppSettings["YXPath"]))
            {
                conn.Open();
                // Unlike updatetable, this script is run as-is, without string.Format.
                SqlCommand cmd = new SqlCommand(s.ToString(), conn);
                cmd.ExecuteNonQuery();
                conn.Close();
                return true;
            }
        }
        catch (Exception eee)
        {
            Response.Write("2."+eee.ToString());
            return false;
        }
    }

    /// <summary>
    /// Makes the path end with a slash: '/' stays '/', and '/yyy' becomes '/yyy/'.
    /// </summary>
    public static string GetAppPath(System.Web.HttpContext context)
    {
        string appPath = context.Request.ApplicationPath;
        if (appPath == "/")
        {
            // 表示 Web应用只有一层目录结构，比如 http://www.site.example
            appPath = appPath;
        }
        else
        {
            // 表示 Web应用可能不只一层目录结构，比如 http://www.site.example/yyy
            appPath = appPath + "/";
        }
        return appPath;
    }
}
