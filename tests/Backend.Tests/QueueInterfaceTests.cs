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

        Assert.Equal("<?xml version='1.0' encoding='GB2312' ?><HtcpoeMessage><Response ServiceName = 'SERVICEXYZ'><Success>1</Success><Description>服务不存在</Description></Response></HtcpoeMessage>", reply);
        DataTable log = OracleDataAccess.Query("select TRANNO from BLJK_LOG000 where LOG000 like '%SERVICEXYZ%' order by ID0000");
        Assert.Equal(new[] { "收到", "回复" }, new[] { log.Rows[log.Rows.Count - 2][0], log.Rows[log.Rows.Count - 1][0] });
    }
}
