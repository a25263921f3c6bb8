/*
 * Helpers built on OracleDataAccess. NextSequenceNumber checks a sequence name and reads its next
 * value. LogSql uses that value to number a row it inserts into XT_SQLRZ0, recording an executed
 * SQL string and how long it took. CreateDbParameter turns an encoded string, with ';' between
 * entries and ',' between fields, into Oracle parameters. The static NomalUser flag, shared by
 * every caller, decides whether LogSql writes anything.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;
using System.Text.RegularExpressions;

public class DataAccessUtil
{
    /// <summary>
    /// Process-wide switch read by LogSql; while it is false, which is the default for a static
    /// bool, no log row is written.
    /// </summary>
    public static bool NomalUser;

	public DataAccessUtil()
	{
	}

    /// <summary>
    /// Returns the next value of the named Oracle sequence as an int, or 0 when the query yields no
    /// row; the value goes through Convert.ToInt32, so a value beyond Int32 range throws.
    /// </summary>
    public static int NextSequenceNumber(string sequence)
    {
        int nextSequenceNumber = 0;
        DataSet ds = null;
        try
        {
            // The name is spliced into SQL text, so it must be a plain identifier with at most one
            // dot-separated owner prefix; for example HR.SQ_X passes, while null or "SQ_X; drop"
            // is rejected.
            if (sequence == null || !Regex.IsMatch(sequence, @"^[A-Za-z_][A-Za-z0-9_$#]*(\.[A-Za-z_][A-Za-z0-9_$#]*)?$"))
            {
                throw new ArgumentException("序列名称无效", "sequence");
            }
            string strSelect = "select " + sequence + ".nextval from DUAL";
            // ExecuteDataSet reads HISCONN straight from configuration, so this query does not use
            // the rewritten connection string from GetConnectionString.
            ds = OracleDataAccess.ExecuteDataSet(strSelect); 
            if (ds.Tables[0].Rows.Count > 0)
            {
                nextSequenceNumber = Convert.ToInt32(ds.Tables[0].Rows[0][0]);
            }	
        }
        catch (Exception err)
        {
            throw err;
        }
        return nextSequenceNumber;
    }

    /// <summary>
    /// Records one executed statement with its elapsed milliseconds and a remark; the user, address
    /// and subsystem columns get fixed placeholder values.
    /// </summary>
    public static void LogSql(string sqlString, int millSeconds, string remark)
    {
        if (!NomalUser)
        {
            return;
        }
        string strInsert = "";
        DbParameter[] pars = null;
        try
        {
            // Statements containing "from DUAL", such as the sequence read in NextSequenceNumber,
            // and the log insert itself are skipped, so the logger's own queries produce no log
            // rows; the match is case-sensitive.
            if (sqlString.IndexOf("from DUAL") != -1 || sqlString.IndexOf("insert into XT_SQLRZ0") != -1)
            {
                return;
            }
            int id = NextSequenceNumber("SQ_XT_SQLRZ0_ID0000");
            // JCID00 is filled on the server from userenv('SESSIONID'), the current Oracle session
            // id, so it needs no bound value; that is why nine parameters cover ten columns.
            strInsert = "insert into XT_SQLRZ0(ID0000,YGBH00,YGXM00,JSJIP0,JSJMAC,XTDM00,SQL000,ZXSJ00,JCID00,BZ0000) values(:Id,:UserId,:UserName,:IpAddress,:MacAddress,:SubSystemId,:Sql,:MillSeconds,userenv('SESSIONID'),:Remark)";
            pars = new DbParameter[9];
            pars[0] = new OracleParameter(":Id", id);
            pars[1] = new OracleParameter(":UserId", Convert.ToInt32(0));
            pars[2] = new OracleParameter(":UserName", "未登录");
            pars[3] = new OracleParameter(":IpAddress", "0");
            pars[4] = new OracleParameter(":MacAddress", "0");
            pars[5] = new OracleParameter(":SubSystemId", "0");
            pars[6] = new OracleParameter(":SQL", sqlString);
            pars[7] = new OracleParameter(":MillSeconds", millSeconds);
            pars[8] = new OracleParameter(":Remark", remark);
            OracleDataAccess.ExecuteNoneQuery(strInsert, pars);
        }
        catch (Exception err)
        {
            throw err;
        }
    }

    /// <summary>
    /// Parses entries of the form name,value,type,size[,direction]; for example
    /// "p1,abc,varchar2,10;p2,5,number,8,out" yields a VarChar parameter of size 10 holding "abc"
    /// and an output Number parameter of size 8 holding 5.0. Empty entries between semicolons are
    /// dropped.
    /// </summary>
    public static DbParameter[] CreateDbParameter(string strParamValues)
    {
        DbParameter[] pars = null;
        string[] strArrSqls, strArrParams;

        try
        {
            strArrSqls = strParamValues.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            pars = new DbParameter[strArrSqls.Length];
            for (int i = 0; i < strArrSqls.Length; i++)
            {
                string strParam = strArrSqls[i];
                strArrParams = strParam.Split(new char[] { ',' });
                pars[i] = new OracleParameter();
                // Type prefixes are compared case-insensitively; a type that starts with none of
                // varchar, nvarchar or number leaves the unnamed parameter created just above in
                // that slot.
                if (strArrParams[2].ToLower().StartsWith("varchar"))
                {
                    pars[i] = new OracleParameter(strArrParams[0], OracleType.VarChar, Convert.ToInt32(strArrParams[3]));
                    pars[i].Value = strArrParams[1];
                }
                if (strArrParams[2].ToLower().StartsWith("nvarchar"))
                {
                    pars[i] = new OracleParameter(strArrParams[0], OracleType.NVarChar, Convert.ToInt32(strArrParams[3]));
                    pars[i].Value = strArrParams[1];
                }
                else if (strArrParams[2].ToLower().StartsWith("number"))
                {
                    pars[i] = new OracleParameter(strArrParams[0], OracleType.Number, Convert.ToInt32(strArrParams[3]));
                    pars[i].Value = Convert.ToDouble(strArrParams[1]);
                }
                // Only a fifth field starting with "out" changes the direction to Output; any
                // other fifth field, or none at all, keeps the default Input direction.
                if (strArrParams.Length == 5)
                {
                    if (strArrParams[4].StartsWith("out"))
                    {
                        pars[i].Direction = ParameterDirection.Output;
                    }
                }
            }
        }
        catch (Exception)
        {
            // Any parsing failure, such as a missing field or a size or number value that is not
            // numeric, is replaced by this one generic format message, and the original exception
            // is not kept.
            throw new Exception("参数值字符串格式错误！");
        }
        return pars;
    }

}
