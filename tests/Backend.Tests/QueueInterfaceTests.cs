/*
 * Calls the QueueInterface entry points one at a time with a request string and compares the
 * reply: the connection check, OrderProcess with an unknown service, the bed query, the stock
 * check and HisNewsApply. Where the answer depends on table contents, the needed rows are inserted
 * first through OracleDataAccess. The log table BLJK_LOG000 is read back to see that a request and
 * its reply were both recorded, in that order.
 */
using System.Data;
using Xunit;

public class QueueInterfaceTests
{
    [Fact]
    public void ConnecttoDbAnswersSuccess()
    {
        Assert.Equal("数据库连接成功", new QueueInterface().ConnecttoDb());
    }

    [Fact]
    public void UnknownServiceIsAnsweredAndLogged()
    {
        string request = "<HtcpoeMessage><Request><ServiceName>SERVICEXYZ</ServiceName></Request></HtcpoeMessage>";

        string reply = new QueueInterface().OrderProcess(request);

        // The reply still carries the full declaration, and here the ServiceName quotes have no
        // trailing space.
        Assert.Equal("<?xml version='1.0' encoding='GB2312' ?><HtcpoeMessage><Response ServiceName = 'SERVICEXYZ'><Success>1</Success><Description>服务不存在</Description></Response></HtcpoeMessage>", reply);
        DataTable log = OracleDataAccess.Query("select TRANNO from BLJK_LOG000 where LOG000 like '%SERVICEXYZ%' order by ID0000");
        // The last two matching rows, taken in ID0000 order, must be the received entry followed
        // by the reply entry.
        Assert.Equal(new[] { "收到", "回复" }, new[] { log.Rows[log.Rows.Count - 2][0], log.Rows[log.Rows.Count - 1][0] });
    }

    [Fact]
    public void QueryBedAnswersTheBedsAndFreeBedsOfEachWardForTheHospitalOnly()
    {
        OracleDataAccess.ExecuteNoneQuery("insert into QYZX_ORGNAME values ('H001', '市一院')");
        OracleDataAccess.ExecuteNoneQuery("insert into QYZX_ORGDZ0 values ('H001')");
        // W1 has three beds flagged '0', '1', '0' and W2 one bed flagged '1'. A free bed is one
        // flagged '0', so W1 gives BED_NUM 3 and SURPLUS_BED_NUM 2, and W2 gives 1 and 0. COUNT is
        // 2 for the two wards.
        OracleDataAccess.ExecuteNoneQuery("insert into ZY_CWSZ00 values ('W1', '内科', '01', '0'), ('W1', '内科', '02', '1'), ('W1', '内科', '03', '0'), ('W2', '外科', '01', '1')");
        string request = "<body><head><userid>u</userid><password>p</password><tran_no>1</tran_no></head><resquest><S00.00.00.02><ORG_CODE>{0}</ORG_CODE></S00.00.00.02></resquest></body>";

        string reply = new QueueInterface().QueryBed(string.Format(request, "H001"));

        Assert.StartsWith("<body><response><ORG_CODE value='H001'><RET_CODE>0</RET_CODE><RET_INFO>成功</RET_INFO><ORG_NAME>市一院</ORG_NAME><COUNT>2</COUNT>", reply);
        Assert.Contains("<BED_INFOR><WARD_ID>W1</WARD_ID><WARD_NAME>内科</WARD_NAME><BED_NUM>3</BED_NUM><SURPLUS_BED_NUM>2</SURPLUS_BED_NUM></BED_INFOR>", reply);
        Assert.Contains("<WARD_ID>W2</WARD_ID><WARD_NAME>外科</WARD_NAME><BED_NUM>1</BED_NUM><SURPLUS_BED_NUM>0</SURPLUS_BED_NUM>", reply);
        // H002 has no QYZX_ORGDZ0 row, so the request is refused as coming from an illegal user.
        Assert.Contains("<RET_CODE>1</RET_CODE><RET_INFO>非法用户操作</RET_INFO>", new QueueInterface().QueryBed(string.Format(request, "H002")));
    }

    [Fact]
    public void StockCheckAnswersAShortStock()
    {
        OracleDataAccess.ExecuteNoneQuery("insert into VW_YF_YPKCXX values ('KC2', '布洛芬', 1, 3, 2)");

        // The dose of 3 exceeds the single stock row of 2, so the stock is short.
        string reply = new QueueInterface().StockCheck("<HtcpoeMessage><Drug><DrugCode>KC2</DrugCode><Dose>3</Dose></Drug></HtcpoeMessage>");

        Assert.Equal("<HtcpoeMessage><Response ServiceName='SERVICESTOCKVERIFY'><Success>1</Success><Description>药品布洛芬库存不足，现有库存2</Description></Response></HtcpoeMessage>", reply);
    }

    [Fact]
    public void HisNewsApplyAnswersBalanceAndPrice()
    {
        OracleDataAccess.ExecuteNoneQuery("insert into BM_BRXXB0 values (201, '张三')");
        OracleDataAccess.ExecuteNoneQuery("insert into ZY_BRZHXX values (201, 88.5)");
        OracleDataAccess.ExecuteNoneQuery("insert into BM_YD0000 values ('JG2', '维生素C')");
        OracleDataAccess.ExecuteNoneQuery("insert into BM_BMBM00 values (32, '中药房', 'YF32')");
        OracleDataAccess.ExecuteNoneQuery("insert into VW_YF_YPKCXX values ('JG2', '维生素C', 32, 1.5, 9)");

        string reply = new QueueInterface().HisNewsApply("<HtcpoeMessage><Request><ServiceName>S</ServiceName></Request><PID>201</PID><DrugCode>JG2</DrugCode><StoreCode>YF32</StoreCode></HtcpoeMessage>");

        // The balance 88.5 comes from ZY_BRZHXX for PID 201, and the price 1.5 from the stock row
        // of department 32, which YF32 names. ServiceName is echoed from the request in double
        // quotes.
        Assert.Equal("<HtcpoeMessage><Response ServiceName=\"S\"><Success>0</Success><Description>的账户余额：88.5! 零售价:1.5</Description></Response></HtcpoeMessage>", reply);
    }

    [Fact]
    public void HisNewsApplyWithEveryFieldEmptyIsRefused()
    {
        // All three elements are present but empty, which is refused before any lookup.
        string reply = new QueueInterface().HisNewsApply("<HtcpoeMessage><Request><ServiceName>S</ServiceName></Request><PID/><DrugCode/><StoreCode/></HtcpoeMessage>");

        Assert.Contains("<Success>1</Success><Description>传进来的参数全部为空</Description>", reply);
    }
}
