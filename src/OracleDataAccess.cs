/*
 * Static wrappers around System.Data.OracleClient. Each method opens its own connection, runs one
 * query, non-query, stored procedure or batch, closes the connection and returns a DataTable,
 * DataSet, count or flag. Most methods get the connection string from GetConnectionString, which
 * reads HISCONN from configuration once, rewrites its user part and caches the result in a static
 * field for later calls; ExecuteDataSet instead reads HISCONN again on every call and does not
 * rewrite it. Oracle errors are rethrown as plain Exceptions that carry only the message text.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;
using System.Text.RegularExpressions;

public class OracleDataAccess
{
    /// <summary>
    /// Cache filled by GetConnectionString; an empty string means it has not been loaded yet.
    /// </summary>
    private static string connectionString = "";
	public OracleDataAccess()
	{
	}

    /// <summary>
    /// Only builds a stored-procedure command on the caller's connection and never opens or
    /// executes it; each parameter is cast to OracleParameter, so any other IDataParameter
    /// implementation throws InvalidCastException.
    /// </summary>
    public static OracleCommand BuildQueryCommand(OracleConnection connection, string storedProcName, IDataParameter[] parameters)
    {
        OracleCommand command = new OracleCommand(storedProcName, connection);
        command.CommandType = CommandType.StoredProcedure;
        OracleParameter para;
        foreach (IDataParameter parameter in parameters)
        {
            para = (OracleParameter)parameter;
            command.Parameters.Add(para);
        }
        return command;
    }

    /// <summary>
    /// Parameterless form of the builder above; the caller still has to open the connection and
    /// execute the command.
    /// </summary>
    public static OracleCommand BuildQueryCommand(OracleConnection connection, string storedProcName)
    {
        OracleCommand command = new OracleCommand(storedProcName, connection);
        command.CommandType = CommandType.StoredProcedure;
        return command;
    }

    /// <summary>
    /// Fills a DataSet through an adapter with the raw SQL text and returns its first table, so a
    /// statement that produces no result set leaves no table for the final indexing.
    /// </summary>
    public static DataTable ExecuteQuery(string SQLString)
    {
        string connectionString = GetConnectionString();
        using (OracleConnection myConn = new OracleConnection(connectionString))
        {
            DataSet ds = new DataSet();
            try
            {
                // A new OracleConnection starts closed, so this branch opens it; the Close in
                // finally runs before the using block disposes the connection.
                if (myConn.State == ConnectionState.Closed)
                {
                    myConn.Open();
                }
                OracleDataAdapter adapter = new OracleDataAdapter(SQLString, myConn);
                adapter.Fill(ds, "ds");
            }
            catch (OracleException ex)
            {
                // Only OracleException is wrapped, keeping just its message; any other exception
                // type propagates unchanged.
                throw new Exception(ex.Message); 
            }
            finally
            {
                myConn.Close();
            }
            return ds.Tables[0];
        }
    }

    /// <summary>
    /// 执行查询(Text语句)
    /// </summary>
    /// <param name="SQLString">Sql语句</param>
    /// <returns></returns>
    public static DataTable Query(string SQLString)
    {
        // Follows the same open, fill and first-table path as ExecuteQuery(string); GetSequence
        // reads sequences through this method.
        string connectionString = GetConnectionString();
        using (OracleConnection myConn = new OracleConnection(connectionString))
        {
            DataSet ds = new DataSet();
            try
            {
                if (myConn.State == ConnectionState.Closed)
                {
                    myConn.Open();
                }
                OracleDataAdapter adapter = new OracleDataAdapter(SQLString, myConn);
                adapter.Fill(ds, "ds");
            }
            catch (OracleException ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                myConn.Close();
            }
            return ds.Tables[0];
        }
    }

    /// <summary>
    ///  执行查询(Text语句/参数数组)
    /// </summary>
    /// <param name="SQLString">Sql语句</param>
    /// <param name="parameters">参数</param>
    /// <returns></returns>
    public static DataTable ExecuteQuery(string SQLString, DbParameter[] parameters)
    {
        // Parameterized variant; the names of the supplied parameters must match the placeholders
        // used in SQLString.
        string connectionString = GetConnectionString();
        using (OracleConnection myConn = new OracleConnection(connectionString))
        {
            DataSet ds = new DataSet();
            try
            {
                if (myConn.State == ConnectionState.Closed)
                {
                    myConn.Open();
                }
                OracleCommand myCmd = new OracleCommand(SQLString, myConn);
                myCmd.CommandType = CommandType.Text;
                myCmd.Parameters.Clear();
                myCmd.Parameters.AddRange(parameters);
                OracleDataAdapter adapter = new OracleDataAdapter();
                adapter.SelectCommand = myCmd;
                // Without a source table name, Fill names the first table "Table"; callers get it
                // back by index, not by name.
                adapter.Fill(ds);
            }
            catch (OracleException ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                myConn.Close();
            }
            return ds.Tables[0];
        }
    }


    /// <summary>
    /// 执行SQL语句，返回受影响行数
    /// </summary>
    /// <param name="SQLString"></param>
    /// <returns></returns>
    public static int ExecuteNoneQuery(string SQLString)
    {
        // Runs the text with no parameters and no transaction, so the statement commits on its own
        // when it succeeds.
        string connectionString = GetConnectionString();
        int rows = 0;
        using (OracleConnection connection = new OracleConnection(connectionString))
        {
            try
            {
                if (connection.State == ConnectionState.Closed)
                {
                    connection.Open();
                }
                OracleCommand myCmd = new OracleCommand(SQLString, connection);
                rows = myCmd.ExecuteNonQuery();
            }
            catch (OracleException ex)
            {
                 throw new Exception(ex.Message); 
            }
            finally
            {
                connection.Close();
            }
            return rows;
        }
    }

    /// <summary>
    /// 执行SQL语句，返回受影响行数
    /// </summary>
    /// <param name="queryString">SQL语句</param>
    /// <param name="parameters">参数</param>
    /// <returns>受影响行数</returns>
    public static int ExecuteNoneQuery(string queryString, DbParameter[] parameters)
    {
        // Parameterized form used by DataAccessUtil.LogSql; the names in the array must correspond
        // to the placeholders in queryString.
        string connectionString = GetConnectionString();
        int rows = 0;
        using (OracleConnection connection = new OracleConnection(connectionString))
        {
            try
            {
                if (connection.State == ConnectionState.Closed)
                {
                    connection.Open();
                }
                OracleCommand myCmd = new OracleCommand(queryString, connection);
                myCmd.CommandText = queryString;
                myCmd.CommandType = CommandType.Text;
                myCmd.Parameters.Clear();
                myCmd.Parameters.AddRange(parameters);
                rows = myCmd.ExecuteNonQuery();
            }
            catch (OracleException ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                connection.Close();
            }
            return rows;
        }
    }

    /// <summary>
    /// 调用存储过程,返回受影响行数
    /// </summary>
    /// <param name="procedureName"></param>
    /// <param name="parameters"></param>
    public static int ExecuteNoneQueryByProcedure(string procedureName, DbParameter[] parameters)
    {
        // Runs a stored procedure by name; output parameters in the array, such as those
        // CreateDbParameter builds from an "out" field, hold the returned values after the call.
        string connectionString = GetConnectionString();
        int rows = 0;
        using (OracleConnection connection = new OracleConnection(connectionString))
        {
            try
            {
                if (connection.State == ConnectionState.Closed)
                {
                    connection.Open();
                }
                OracleCommand myCmd = new OracleCommand(procedureName, connection);
                myCmd.CommandText = procedureName;
                myCmd.CommandType = CommandType.StoredProcedure;
                myCmd.Parameters.Clear();
                myCmd.Parameters.AddRange(parameters);
                rows = myCmd.ExecuteNonQuery();
            }
            catch (OracleException ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                connection.Close();
            }
            return rows;
        }
    }



    /// <summary>
    /// Holds the configured string while GetConnectionString edits it; only the finished value is
    /// cached in connectionString.
    /// </summary>
    private static string strConnOri = "";
    /// <summary>
    /// Reads and rewrites HISCONN only while the cache is empty; later calls return the cached
    /// value even if the configuration changes afterwards.
    /// </summary>
    public static string GetConnectionString()
    {
        try
        {
            if (connectionString == "")//如果为空则重新获取数据，不为空使用上一次的数据，相当于只在第一次读数据库
            {
                strConnOri = System.Configuration.ConfigurationManager.ConnectionStrings["HISCONN"].ConnectionString;
                // Only an entry that exists but is empty reaches this message.
                if (strConnOri == "")
                {
                    throw new Exception("配置文件中连接字符串未找到");//进行错误的值添加
                }
                //替换连接字符串中的数据库用户
                strConnOri = strConnOri.Replace("p***", "sd_dzbljk");
                // Both replacements point different user fragments at the same account, and
                // Replace changes every occurrence in the string.
                strConnOri = strConnOri.Replace("sd_hospital", "sd_dzbljk");
                connectionString = strConnOri;
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
        return connectionString;
    }


    /// <summary>
    /// Returns the whole DataSet rather than one table, and the params array lets callers pass no
    /// parameters at all, as NextSequenceNumber does.
    /// </summary>
    public static DataSet ExecuteDataSet(string SQLString, params DbParameter[] parameters)
    {
        string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["HISCONN"].ConnectionString;
        using (OracleConnection myConn = new OracleConnection(connectionString))
        {
            DataSet ds = new DataSet();
            try
            {
                if (myConn.State == ConnectionState.Closed)
                {
                    myConn.Open();
                }
                OracleCommand myCmd = new OracleCommand(SQLString, myConn);
                myCmd.CommandType = CommandType.Text;
                myCmd.Parameters.Clear();
                myCmd.Parameters.AddRange(parameters);
                OracleDataAdapter adapter = new OracleDataAdapter();
                adapter.SelectCommand = myCmd;
                adapter.Fill(ds);
            }
            catch (OracleException ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                myConn.Close();
            }
            return ds;
        }
    }

    #region "关于Transaction事务的调式"
    /// <summary>
    /// Runs each list item's ToString() text as one statement on a shared command inside a single
    /// transaction and commits only after all of them succeed. Any failure rolls everything back
    /// and rethrows, so the method either returns true or throws; an empty list commits an empty
    /// transaction and returns true.
    /// </summary>
    public static bool ExecuteTransaction(System.Collections.ArrayList arraySql)
    {
        string connectionString = GetConnectionString();
        bool ret = false;
        OracleTransaction trans = null;
        OracleCommand myCmd = null;

        using (OracleConnection myConn = new OracleConnection(connectionString))
        {
            try
            {
                if (myConn.State == ConnectionState.Closed)
                {
                    myConn.Open();
                }
                myCmd = new OracleCommand("", myConn);
                trans = myConn.BeginTransaction();
                myCmd.Transaction = trans;
                for (int i = 0; i < arraySql.Count; i++)
                {
                    string strSQL = arraySql[i].ToString();
                    // Items whose trimmed text is at most one character long, such as blank
                    // entries or a lone ';', are skipped instead of being sent to the server.
                    if (strSQL.Trim().Length > 1)
                    {
                        myCmd.CommandText = strSQL;
                        myCmd.CommandType = CommandType.Text;
                        // No parameters are bound, so every statement must carry its values
                        // inline.
                        myCmd.Parameters.Clear();
                        myCmd.ExecuteNonQuery();
                    }
                }
                trans.Commit();
                ret = true;
            }
            catch (Exception ex)
            {
                // trans is still null when opening the connection or beginning the transaction
                // failed, and then there is nothing to roll back.
                if (trans != null)
                {
                    trans.Rollback();
                }
                ret = false;
                throw ex;
            }
            finally
            {
                myConn.Close();
            }

        }
        return ret;
    }
    #endregion

    #region 获取Oracle序列
    /// <summary>
    /// Returns the next value as a string, or "0" when no row comes back; unlike NextSequenceNumber
    /// it goes through Query and the rewritten connection string and does no int conversion.
    /// </summary>
    public static string GetSequence(string SequenceName)
    {
        // The same identifier check as in NextSequenceNumber is needed here, because the name is
        // concatenated into the SQL text.
        if (SequenceName == null || !Regex.IsMatch(SequenceName, @"^[A-Za-z_][A-Za-z0-9_$#]*(\.[A-Za-z_][A-Za-z0-9_$#]*)?$"))
        {
            throw new ArgumentException("序列名称无效", "SequenceName");
        }
        // The SEQ alias is the column name used to read the value back from the row.
        string strSQL = " select " + SequenceName + ".nextval SEQ from dual ";
        DataTable mytable = Query(strSQL);
        if (mytable != null && mytable.Rows.Count > 0)
        {
            DataRow drow = mytable.Rows[0];
            return drow["SEQ"].ToString();
        }
        else
            return "0";
    }
    #endregion
}
