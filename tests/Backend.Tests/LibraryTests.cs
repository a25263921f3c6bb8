/*
 * Each test calls a static helper of the data-access or utility classes directly. It checks either
 * the returned value or, for database calls, the rows left behind, read back through
 * OracleDataAccess.Query. Procedure tests build their parameter array with
 * DataAccessUtil.CreateDbParameter and read the outputs from that same array after the call,
 * because output values are copied back into the parameter objects. Rows written here use their
 * own keys (TX, KC3, D9, 'logged'), and the counts and lookups select on those keys.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Xml;
using Xunit;

/// <summary>
/// The library calls of OracleDataAccess, DataAccessUtil and OtherTool, made in-process.
/// </summary>
public class LibraryTests
{
    /// <summary>
    /// Gives the number of rows the query returns. The tests use it to see what an earlier call
    /// left in a table.
    /// </summary>
    static int Count(string sql)
    {
        return OracleDataAccess.Query(sql).Rows.Count;
    }

    [Fact]
    public void ExecuteTransactionCommitsAllStatementsOrNone()
    {
        // The whitespace-only entry in the middle must not spoil the batch: the call still returns
        // true, and both inserts are found afterwards.
        Assert.True(OracleDataAccess.ExecuteTransaction(new ArrayList { "insert into BM_YD0000 values ('TX1', 'a')", " ", "insert into BM_YD0000 values ('TX2', 'b')" }));
        Assert.Equal(2, Count("select * from BM_YD0000 where YPBM00 like 'TX%'"));

        // The second insert repeats TX1 from the first batch, so the call must throw. The count
        // after it shows that the TX3 insert, which ran before the failing one, was undone too.
        Assert.ThrowsAny<Exception>(() => OracleDataAccess.ExecuteTransaction(new ArrayList { "insert into BM_YD0000 values ('TX3', 'c')", "insert into BM_YD0000 values ('TX1', 'd')" }));
        Assert.Equal(0, Count("select * from BM_YD0000 where YPBM00 = 'TX3'"));
    }

    [Fact]
    public void AProcedureCalledWithCreatedParametersGivesItsOutputValues()
    {
        OracleDataAccess.ExecuteNoneQuery("insert into VW_YF_YPKCXX values ('KC3', '甘草片', 1, 3, 10)");
        // Entries are separated by ';' and read name,value,type,size, with an optional fifth field
        // 'out'. as_RESULT has an empty value and is marked out, so it is the slot the procedure
        // fills. Stock for KC3 is the last inserted column, 10, against a requested 4.
        DbParameter[] pars = DataAccessUtil.CreateDbParameter("as_YPBM00,KC3,varchar2,20;ad_YPSL00,4,number,10;ad_ZYID00,0,number,10;as_RESULT,,varchar2,1000,out");

        OracleDataAccess.ExecuteNoneQueryByProcedure("SP_BLJK_StocKcheck", pars);

        // pars[3] is as_RESULT, the fourth entry of the string above. Since 4 does not exceed 10,
        // the procedure reports enough stock with a leading code 0.
        Assert.Equal("0药品甘草片库存充足", pars[3].Value);
    }

    [Fact]
    public void ADoctorForAnUnknownGroupIsRefused()
    {
        DbParameter[] pars = DataAccessUtil.CreateDbParameter("ad_YSZID0,99999,number,10;ad_KSBH00,10,varchar2,10;as_WBZID0,GX,varchar2,10;as_YSBH00,D9,varchar2,10;as_CODE00,,varchar2,10,out;as_MESSAGE,,varchar2,1000,out");

        OracleDataAccess.ExecuteNoneQueryByProcedure("SP_BLJK_YSZMX0_UPDATE", pars);

        // pars[4] and pars[5] are the two out entries, code and message. Group 99999 has no row,
        // so the code is "1" and no detail row for doctor D9 is written.
        Assert.Equal(new object[] { "1", "医生组99999不存在" }, new[] { pars[4].Value, pars[5].Value });
        Assert.Equal(0, Count("select * from BM_YSZMX0 where YSBH00 = 'D9'"));
    }

    [Fact]
    public void CreateDbParameterRefusesABadString()
    {
        // Only three fields, where every accepted string above has at least four, so the string is
        // refused with this message.
        Exception e = Assert.ThrowsAny<Exception>(() => DataAccessUtil.CreateDbParameter("p_id,12,number"));

        Assert.Equal("参数值字符串格式错误！", e.Message);
    }

    [Fact]
    public void GetSequenceCountsUpAndRefusesANameThatIsNotAnIdentifier()
    {
        long first = long.Parse(OracleDataAccess.GetSequence("SQ_BLJK_YZJKB0_LSH000"));

        // Two calls in a row must give consecutive values. A name containing ';' and spaces is
        // refused with ArgumentException before anything reaches the database.
        Assert.Equal(first + 1, long.Parse(OracleDataAccess.GetSequence("SQ_BLJK_YZJKB0_LSH000")));
        Assert.Throws<ArgumentException>(() => OracleDataAccess.GetSequence("dual; drop table dual"));
    }

    [Fact]
    public void LogSqlWritesItsRowOnlyForANomalUser()
    {
        // Both 'not logged' and the DUAL statement below also match '%logged%'. The single row
        // found therefore proves that the call without NomalUser and the statement on DUAL were
        // both left out.
        DataAccessUtil.LogSql("select 'not logged' from BM_YD0000", 5, "");
        DataAccessUtil.NomalUser = true;
        try
        {
            DataAccessUtil.LogSql("select 'logged' from BM_YD0000", 7, "备注");
            DataAccessUtil.LogSql("select 'logged' from DUAL", 7, "");
        }
        finally
        {
            // NomalUser is static, so it is set back in finally. Otherwise later tests would log
            // their SQL even when an assertion here fails.
            DataAccessUtil.NomalUser = false;
        }

        DataTable log = OracleDataAccess.Query("select SQL000, ZXSJ00, BZ0000, YGXM00 from XT_SQLRZ0 where SQL000 like '%logged%'");
        Assert.Equal(1, log.Rows.Count);
        // The count column comes back as the decimal 7m. YGXM00 is "未登录" because no user is signed
        // in during the tests.
        Assert.Equal(new object[] { "select 'logged' from BM_YD0000", 7m, "备注", "未登录" }, log.Rows[0].ItemArray);
    }

    [Fact]
    public void ReadValueFromIniFileReadsAValueOrGivesEmpty()
    {
        string file = Path.GetTempFileName();
        // Spaces around '=' must be trimmed. Section and key are looked up in another case
        // ("server", "HOST") than they are written.
        File.WriteAllText(file, "[Server]\nHost = his.local\n");

        Assert.Equal("his.local", OtherTool.ReadValueFromIniFile("server", "HOST", file));
        Assert.Equal("", OtherTool.ReadValueFromIniFile("Server", "Port", file));
        File.Delete(file);
    }

    [Fact]
    public void GetPYStringGivesPinyinInitials()
    {
        // Each Chinese character becomes its lower-case initial, Latin letters and digits stay,
        // and full-width parentheses become ASCII. A character with no initial gives "*".
        Assert.Equal("zgrAb(1)", OtherTool.GetPYString("中国人Ab（1）"));
        Assert.Equal("*", OtherTool.GetPYChar("亍"));
    }

    [Fact]
    public void GetRandomNumberHasTheLengthAsked()
    {
        Assert.Equal(3, OtherTool.GetRandomNumber(3, false).Length);
        // Passing true adds 14 characters to the requested length. A length of 10 is refused with
        // an empty string rather than an exception.
        Assert.Equal(17, OtherTool.GetRandomNumber(3, true).Length);
        Assert.Equal("", OtherTool.GetRandomNumber(10, false));
    }

    [Fact]
    public void IsIpAddressTellsAnAddress()
    {
        Assert.True(OtherTool.isIpAddress("127.0.0.1"));
        Assert.False(OtherTool.isIpAddress("127.0.1"));
        // Three parts are too few, and 256 is out of a part's 0-255 range.
        Assert.False(OtherTool.isIpAddress("256.0.0.1"));
    }

    [Fact]
    public void ConvertXmlToStringLeadsWithTheUtf8Declaration()
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<a><b>1</b></a>");
        XmlDocument declared = new XmlDocument();
        declared.LoadXml("<?xml version=\"1.0\" encoding=\"GB2312\"?><a><b>1</b></a>");

        // Any existing declaration, GB2312 here, is replaced by a UTF-8 one. The document is
        // written with no whitespace between nodes.
        Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\"?><a><b>1</b></a>", OtherTool.ConvertXmlToString(ref doc));
        Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\"?><a><b>1</b></a>", OtherTool.ConvertXmlToString(ref declared));
    }
}
