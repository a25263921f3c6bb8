/*
 * Each test wraps a service body in an HtcpoeMessage carrying a ServiceName, sends it through
 * QueueInterface.OrderProcess via Call, and then compares the reply and the tables the service
 * should have written. Call strips the reply's declaration so the assertions see only the
 * HtcpoeMessage. Seed rows are inserted with OracleDataAccess before the call, and results are
 * read back with OracleDataAccess.Query in a fixed order so that row indexes are stable. Replies
 * carry Success 0 for a handled request and 1 with a Description for a refused one.
 */
using System.Data;
using Xunit;

/// <summary>
/// The services of OrderProcess, called as the order-entry system calls them, on rows that each
/// test puts into the stand-in HIS database under codes of its own.
/// </summary>
public class OrderProcessTests
{
    /// <summary>
    /// Every reply to OrderProcess starts with exactly this declaration, in single quotes.
    /// </summary>
    const string Header = "<?xml version='1.0' encoding='GB2312' ?>";

    /// <summary>
    /// Reads the start time of the most recent client backend of the 'his' database. The query
    /// itself runs on a pooled connection, whose own backend is included in pg_stat_activity.
    /// </summary>
    static object NewestBackend()
    {
        return OracleDataAccess.Query("select max(backend_start) from pg_stat_activity where datname = 'his' and backend_type = 'client backend'").Rows[0][0];
    }

    /// <summary>
    /// Also checks that the call hands back every connection it opens. The stand-in's pool is
    /// emptied first, so the call takes the connection that NewestBackend opened; one that it leaves
    /// open makes the query after the call start a newer backend. The tests run one at a time
    /// (xunit.runner.json), so no other test starts one meanwhile.
    /// </summary>
    static string Call(string service, string body)
    {
        Npgsql.NpgsqlConnection.ClearAllPools();
        object newest = NewestBackend();
        string reply = new QueueInterface().OrderProcess("<HtcpoeMessage><Request><ServiceName>" + service + "</ServiceName></Request>" + body + "</HtcpoeMessage>");
        Assert.Equal(newest, NewestBackend());
        Assert.StartsWith(Header, reply);
        // The caller gets the reply without the declaration.
        return reply.Substring(Header.Length);
    }

    /// <summary>
    /// Builds one order whose ParentOrderSn equals its OrderSn. OrderCode is "YP-" plus the OrderSn
    /// and the dose is 2 g with a skin test. The first test below expects OrderCode in YPBM00 and
    /// Dose in JL0000.
    /// </summary>
    static string Order(string orderSn, string ipid)
    {
        return "<OrderItem><OrderSn>" + orderSn + "</OrderSn><ParentOrderSn>" + orderSn + "</ParentOrderSn><Ipid>" + ipid + "</Ipid><Pid>1</Pid>" +
            "<LongFlag>1</LongFlag><OrderType>XY</OrderType><OrderCode>YP-" + orderSn + "</OrderCode><OrderContent>青霉素</OrderContent>" +
            "<Drug><Dose>2</Dose><DoseUnitCode>g</DoseUnitCode><SkinTest>1</SkinTest></Drug></OrderItem>";
    }

    [Fact]
    public void OrdersWithFlagTjReachTheWardOrders()
    {
        string reply = Call("SERVICEORDERCHANGE", "<Flag>tj</Flag><User><UserId>7</UserId></User>" + Order("S1", "101") + Order("S2", "101"));

        // Compared exactly: this reply has spaces around '=' and a trailing space inside the
        // ServiceName quotes.
        Assert.Equal("<HtcpoeMessage><Response ServiceName = 'SERVICEORDERCHANGE '><Success>0</Success><Description>成功</Description></Response></HtcpoeMessage>", reply);
        DataTable ward = OracleDataAccess.Query("select YZID00, YPBM00, JL0000 from ZY_BQYZ00 where ZYID00 = '101' order by YZID00");
        Assert.Equal(2, ward.Rows.Count);
        // Ordered by YZID00, row 1 is S2, with YPBM00 "YP-S2" and JL0000 "2" taken from the order.
        Assert.Equal(new object[] { "S2", "YP-S2", "2" }, ward.Rows[1].ItemArray);
    }

    [Fact]
    public void AnOrderWithoutOrderSnIsRefused()
    {
        string reply = Call("SERVICEORDERCHANGE", "<Flag>tj</Flag>" + Order("", "102"));

        Assert.Contains("<Success>1</Success><Description>医嘱号(OrderSn)不能为空</Description>", reply);
        // The refusal comes before anything is written to BLJK_YZJKB0 for Ipid 102.
        Assert.Equal(0, OracleDataAccess.Query("select * from BLJK_YZJKB0 where Ipid = '102'").Rows.Count);
    }

    [Fact]
    public void StockCheckAnswersWhetherTheStockCoversTheDose()
    {
        OracleDataAccess.ExecuteNoneQuery("insert into VW_YF_YPKCXX values ('KC1', '阿莫西林', 1, 3, 4)");
        // Two stock rows for KC1 hold 4 and 1, so the stock checked against the dose is their sum,
        // 5.
        OracleDataAccess.ExecuteNoneQuery("insert into VW_YF_YPKCXX values ('KC1', '阿莫西林', 2, 3, 1)");
        string drug = "<Drug><DrugCode>KC1</DrugCode><Dose>{0}</Dose></Drug>";

        Assert.Contains("<Success>0</Success>", Call("SERVICESTOCKVERIFY", string.Format(drug, 5)));
        // A dose of 5 is covered. A dose of 6 exceeds the total of 5, and the reply names the drug
        // and that total.
        Assert.Contains("<Success>1</Success><Description>药品阿莫西林库存不足，现有库存5</Description>", Call("SERVICESTOCKVERIFY", string.Format(drug, 6)));
    }

    [Fact]
    public void SkinTestResultsAreWrittenOntoEachOrder()
    {
        // The ward orders must already exist. Each OrderItem is matched to its row by Ipid and
        // OrderSn.
        OracleDataAccess.ExecuteNoneQuery("insert into ZY_BQYZ00 (ZYID00, YZID00) values ('103', 'P1')");
        OracleDataAccess.ExecuteNoneQuery("insert into ZY_BQYZ00 (ZYID00, YZID00) values ('103', 'P2')");
        string item = "<OrderItem><Ipid>103</Ipid><OrderSn>{0}</OrderSn><SkinTestResult>{1}</SkinTestResult><SkinTestOpId>9</SkinTestOpId><SkinTestOpName>李</SkinTestOpName></OrderItem>";

        string reply = Call("SERVICESKINTEST", string.Format(item, "P1", "阴性") + string.Format(item, "P2", "阳性"));

        Assert.Contains("<Success>0</Success>", reply);
        DataTable ward = OracleDataAccess.Query("select PSJG00, PSYGH0, PSYGXM from ZY_BQYZ00 where ZYID00 = '103' order by YZID00");
        // Row 0 is P1 with its result, operator id and operator name. Only the result is checked
        // for P2.
        Assert.Equal(new object[] { "阴性", "9", "李" }, ward.Rows[0].ItemArray);
        Assert.Equal("阳性", ward.Rows[1][0]);
    }

    [Fact]
    public void SkinTestOfAnUnknownOrderIsRefused()
    {
        string reply = Call("SERVICESKINTEST", "<OrderItem><Ipid>104</Ipid><OrderSn>P9</OrderSn><SkinTestResult>阴性</SkinTestResult><SkinTestOpId>9</SkinTestOpId></OrderItem>");

        // Ipid 104 has no ward orders, so the unmatched OrderSn is refused and named in the
        // description.
        Assert.Contains("<Success>1</Success><Description>住院病人104没有医嘱P9</Description>", reply);
    }

    [Fact]
    public void DiagnosesAreStoredInOrder()
    {
        // DiagnoseDate is split: its first eight characters go to ZDRQ00 and the rest, "12:00:00",
        // to ZDSJ00.
        string item = "<DiagnoseItem><DiagnoseCode>{0}</DiagnoseCode><DiagnoseName>{1}</DiagnoseName><DiagnoseDate>2026121812:00:00</DiagnoseDate></DiagnoseItem>";

        string reply = Call("SERVICEDIAGNOSE", "<Patient><Ipid>105</Ipid><Pid>5</Pid></Patient><ChiefComplaint>发热</ChiefComplaint>" +
            string.Format(item, "J18", "肺炎") + string.Format(item, "I10", "高血压"));

        Assert.Contains("<Success>0</Success><Description>成功</Description>", reply);
        DataTable diagnoses = OracleDataAccess.Query("select ICD000, ZDRQ00, ZDSJ00, BRZS00, COUNT0 from ZY_BRZD00 where ZYID00 = 105 order by COUNT0");
        // COUNT0 holds position and total as "i-n", so two diagnoses give "1-2" and "2-2". The
        // chief complaint is copied onto every row.
        Assert.Equal(new object[] { "J18", "20261218", "12:00:00", "发热", "1-2" }, diagnoses.Rows[0].ItemArray);
        Assert.Equal(new object[] { "I10", "20261218", "12:00:00", "发热", "2-2" }, diagnoses.Rows[1].ItemArray);
    }

    [Fact]
    public void NoDiagnosisAndNoChiefComplaintIsNoData()
    {
        string reply = Call("SERVICEDIAGNOSE", "<Patient><Ipid>106</Ipid><Pid>6</Pid></Patient>");

        // With neither a DiagnoseItem nor a ChiefComplaint, the request is refused as no data and
        // no row is written.
        Assert.Contains("<Success>1</Success><Description>无数据</Description>", reply);
        Assert.Equal(0, OracleDataAccess.Query("select * from ZY_BRZD00 where ZYID00 = 106").Rows.Count);
    }

    [Fact]
    public void DrugPriceAndBalanceAreAnsweredFromTheirTables()
    {
        OracleDataAccess.ExecuteNoneQuery("insert into BM_YD0000 values ('JG1', '头孢')");
        OracleDataAccess.ExecuteNoneQuery("insert into BM_BMBM00 values (31, '西药房', 'YF31')");
        // The stock row's third column, 31, is the department that BM_BMBM00 gives for store code
        // YF31, so the StoreCode in the request reaches this price and quantity.
        OracleDataAccess.ExecuteNoneQuery("insert into VW_YF_YPKCXX values ('JG1', '头孢', 31, 12.5, 7)");
        OracleDataAccess.ExecuteNoneQuery("insert into ZY_BRZHXX values (107, 320.5)");

        // The description joins drug name, retail price and stock. A code missing from BM_YD0000
        // is refused with that code.
        Assert.Contains("<Success>0</Success><Description>头孢 零售价:12.5 库存:7</Description>", Call("SERVICEDRUGPRICE", "<DrugCode>JG1</DrugCode><StoreCode>YF31</StoreCode>"));
        Assert.Contains("<Success>1</Success><Description>药品代码:JG9不存在!</Description>", Call("SERVICEDRUGPRICE", "<DrugCode>JG9</DrugCode><StoreCode>YF31</StoreCode>"));
        // The balance comes from the ZY_BRZHXX row of patient 107.
        Assert.Contains("<Success>0</Success><Description>病人编号107的账户余额：320.5</Description>", Call("SERVICEDRUGSELF", "<PID>107</PID>"));
    }

    [Fact]
    public void ARequestThatIsNotXmlGetsAnErrorReply()
    {
        // OrderProcess is called directly because Call always closes Request and HtcpoeMessage,
        // and this request must be left unclosed.
        string reply = new QueueInterface().OrderProcess("<HtcpoeMessage><Request><ServiceName>SERVICESTOCKVERIFY</ServiceName>");

        Assert.Contains("<Success>1</Success><Description>传入的串不是一个完整的xml串,", reply);
    }

    [Fact]
    public void DoctorGroupsAreStoredEachWithItsOwnDoctors()
    {
        // Two groups, ZA with doctors D1 and D2 and ZB with D3, all in department 10.
        string group = "<Group><GroupId>{0}</GroupId><GroupName>{0}组</GroupName><DeptId>10</DeptId><GroupFlag>1</GroupFlag>{1}</Group>";
        string doctor = "<GroupDetail><DoctorId>{0}</DoctorId></GroupDetail>";

        string reply = Call("SERVICEDOCTORGROUP", string.Format(group, "ZA", string.Format(doctor, "D1") + string.Format(doctor, "D2")) +
            string.Format(group, "ZB", string.Format(doctor, "D3")));

        // This reply has no spaces in the ServiceName attribute and an empty Description on
        // success.
        Assert.Equal("<HtcpoeMessage><Response ServiceName='SERVICEDOCTORGROUP'><Success>0</Success><Description></Description></Response></HtcpoeMessage>", reply);
        // Detail rows are joined to their group through YSZID0, so each doctor must be stored
        // under the id of the group it came in.
        DataTable doctors = OracleDataAccess.Query("select g.WBZID0, g.YSZMC0, d.YSBH00 from BM_YSZ000 g, BM_YSZMX0 d where g.YSZID0 = d.YSZID0 and g.WBZID0 in ('ZA', 'ZB') order by d.YSBH00");
        Assert.Equal(3, doctors.Rows.Count);
        Assert.Equal(new object[] { "ZA", "ZA组", "D2" }, doctors.Rows[1].ItemArray);
        // Sorted by doctor, rows are D1, D2, D3. D2 stays with ZA and D3 with ZB.
        Assert.Equal(new object[] { "ZB", "ZB组", "D3" }, doctors.Rows[2].ItemArray);
    }
}
