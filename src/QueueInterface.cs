/*
 * Exposes an ASMX web service that takes XML messages wrapped in an HtcpoeMessage element, reads
 * or writes Oracle data through stored procedures, functions and queries, and answers with an XML
 * reply carrying a Success code and a Description. OrderProcess is the main entry: it logs the raw
 * request with LogSql, reads Request/ServiceName, passes the whole string to one handler per
 * service name, logs the reply and prefixes an XML declaration. Each handler parses the message
 * again, pulls field text with XmlNodeValue or CurXmlNodeValue (both turn a missing node into an
 * empty string), opens its own connection from OracleDataAccess and mostly wraps its calls in a
 * transaction. A Success of 0 means the work went through and 1 means it failed, with the
 * validation or database message in Description. QueryBed and ConnecttoDb are separate web methods
 * with their own reply shapes.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Services;
using System.Xml;
using System.Data.OracleClient;

/// <summary>
/// Each [WebMethod] in this class is exposed as a SOAP operation; methods without the attribute are
/// not exposed, and OrderProcess reaches several of them through its service-name dispatch.
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class QueueInterface : System.Web.Services.WebService
{
    public string teststr = "";

    public QueueInterface()
    {
    }

    /// <summary>
    /// Connectivity probe: builds a connection string from the HISCONN configuration entry, opens
    /// and at once closes a connection, and returns either a success text or the Oracle error
    /// message. No data is read or written.
    /// </summary>
    [WebMethod]
    public string ConnecttoDb()
    {
        string ErrorStr = "", strConn = "", parameters = "", hisConn = "";
        OracleConnection conn = null;

        try
        {

            if (parameters == "")
            {
                // Reads the HISCONN connection string from the application's configuration file;
                // the check below rejects an empty entry by throwing.
                hisConn = ConfigurationManager.ConnectionStrings["HISCONN"].ConnectionString;
                if (hisConn == "")
                { throw new Exception("配置文件中连接字符串未找到"); }
                strConn = hisConn;
                // Both replacements rewrite parts of the configured string to the same fixed
                // value, so the probe connects with settings that differ from the raw HISCONN
                // entry; if neither substring occurs, the string is used unchanged.
                strConn = strConn.Replace("p***", "sd_dzbljk");
                strConn = strConn.Replace("sd_hospital", "sd_dzbljk");
                conn = new OracleConnection(strConn);
                // Open followed by Close is the whole test: reaching the next line means the
                // database accepted the connection.
                conn.Open();
                conn.Close();
                ErrorStr = "数据库连接成功";
            }
        }
        catch (OracleException e)
        {
            // Only OracleException is handled here; its message becomes the method result, with
            // the parameters text appended after it.
            ErrorStr = e.Message + parameters;
        }
        return ErrorStr;
    }

    /// <summary>
    /// 医嘱业务交互定一个总的入口
    /// </summary>
    /// <param name="Request"></param>
    /// <returns></returns>
    [WebMethod]
    public string OrderProcess(string Request)
    {
        // Response stays empty until a handler answers; every path below fills it with an
        // HtcpoeMessage reply whose Success is 0 or 1.
        string Response = "";
        string ErrorMsg = "";

        string errorString = "";

        // This declaration is prepended only at the final return, after the reply has been logged;
        // the early return for a logging failure goes out without it.
        string responseBindString = "<?xml version='1.0' encoding='GB2312' ?>";
        string serviceName = "";
        try
        {
            try
            {
                // The raw request is logged before any parsing, so even malformed XML is recorded.
                // Any exception from LogSql is caught just below and turned into a Success 1 reply
                // with an empty ServiceName, skipping parsing, dispatch and the reply log.
                LogSql("收到", Request);
            }
            catch (Exception e)
            {
                ErrorMsg = e.Message;
                Response = "<HtcpoeMessage><Response ServiceName = ''><Success>1</Success><Description>" + ErrorMsg + "</Description></Response></HtcpoeMessage>";
                return Response;
            }


            XmlDocument doc = new XmlDocument();
            // Clearing XmlResolver stops LoadXml from fetching external DTDs or entities named in
            // the request; every handler sets it the same way before it parses.
            doc.XmlResolver = null;

            // errorString labels a failure for the outer catch: it holds the incomplete-XML text
            // only while LoadXml runs and is cleared once parsing succeeds, so later exceptions
            // carry only their own message after the leading comma.
            errorString = "传入的串不是一个完整的xml串";
            doc.LoadXml(Request);
            // A missing ServiceName node reads as an empty string and ends in the
            // service-does-not-exist reply at the bottom of the dispatch chain.
            serviceName = XmlNodeValue(doc, "HtcpoeMessage/Request/ServiceName");
            errorString = "";
            if (ErrorMsg != "")
            {
                return "<HtcpoeMessage><Response ServiceName = ''><Success>1</Success><Description>" + ErrorMsg + "</Description></Response></HtcpoeMessage>";
            }
            // Each handler receives the original request string rather than the parsed document
            // and parses it again itself. Handlers catch most of their own errors and return a
            // full HtcpoeMessage; whatever they let through lands in the catch below.
            if (serviceName == "SERVICEORDERCHANGE")
            {
                Response = OrderRequest(Request); //医嘱同步
            }
            else if (serviceName == "SERVICESTOCKVERIFY")
            {

                //库存
                Response = StockCheckP(Request);
            }
            else if (serviceName == "SERVICESKINTEST")
            {
                //皮试结果回写
                Response = OrderSkinTest(Request);
            }
            else if (serviceName == "SERVICEDIAGNOSE")//入院诊断
            {
                // Diagnosis messages carry Patient/Ipid and Patient/Pid rather than per-item ids,
                // and the handler checks both before touching the database.
                Response = UpdatePatientDiagnose(Request);
            }
            else if (serviceName == "SERVICEDRUGPRICE" || serviceName == "SERVICEDRUGSELF")
            {
                // Drug price and self-provided drug requests share one handler, which passes this
                // service name on to its stored procedure as the query type.
                Response = GetOtherInfoP(Request);
            }
            else if (serviceName == "SERVICEDOCTORGROUP")
            {
                // Doctor-group synchronisation commits group by group, so a failure part way
                // through leaves the earlier groups written.
                Response = updateDoctorGroup(Request);
            }
            else
            {
                Response = "<HtcpoeMessage><Response ServiceName = '" + serviceName + "'><Success>1</Success><Description>服务不存在</Description></Response></HtcpoeMessage>";
            }
        }
        catch (Exception e)
        {
            // Example: bad XML gives a Description made of the incomplete-XML label, a comma and
            // the XmlException message; a later failure gives a comma followed by the message.
            // ServiceName is whatever was read before the failure, so it is empty when parsing
            // failed.
            ErrorMsg = errorString + "," + e.Message;
            Response = "<HtcpoeMessage><Response ServiceName = '" + serviceName + "'><Success>1</Success><Description>" + ErrorMsg + "</Description></Response></HtcpoeMessage>";
        }
        // The reply is logged without the XML declaration. This call sits outside the try, so a
        // logging failure here leaves the method as an exception instead of a reply.
        LogSql("回复", Response);
        return responseBindString + Response;
    }

    /// <summary>
    /// 医嘱同步，从HIS到E-HIS
    /// </summary>
    /// <param name="Request">XML格式的请求信息</param>
    /// <returns></returns>
    public string OrderRequest(string Request)
    {
        // Starts at failure: Success stays 1 unless a stored-procedure call or the final branch
        // after the loop sets it to 0.
        string Success = "1";
        string Description = "";
        string orderSn = "", parentOrderSn = "", drugCode = "", Dose = "", DoseUnitCode = "", orderType = "";
        // Temporary batch number shared by every order row of this request; it is sent with each
        // row and sent again to the follow-up procedure when Flag is tj.
        float lsnum = 0;
        OracleConnection orderConn = null;
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            doc.LoadXml(Request);
            LogSql("测试", Request);
            // Flag and the user come from the message header and apply to every order item; Flag
            // is checked for emptiness only inside the loop, so a request with no OrderItem skips
            // that check.
            string Flag = XmlNodeValue(doc, "HtcpoeMessage/Flag");
            string UserId = XmlNodeValue(doc, "HtcpoeMessage/User/UserId");
            string UserName = XmlNodeValue(doc, "HtcpoeMessage/User/UserName");
            // The // XPath collects OrderItem elements at any depth of the document, in document
            // order.
            XmlNodeList orders = doc.SelectNodes("//OrderItem");
            // Draws the next value of the temporary-number sequence through OracleDataAccess
            // before this method's own connection and transaction exist; Convert.ToInt32 throws if
            // the value cannot be converted, and the int is then widened to float.
            lsnum = Convert.ToInt32(OracleDataAccess.GetSequence("SQ_BLJK_YZJKB0_LSH000"));//获得临时序列号
            string strConn = OracleDataAccess.GetConnectionString();
            orderConn = new OracleConnection(strConn);
            // One connection and one transaction serve every order item; the same command object
            // is reused for each row with its parameter list rebuilt.
            orderConn.Open();
            OracleCommand orderCmd = new OracleCommand("SP_BLJK_YZCL00", orderConn);
            OracleTransaction transaction = orderConn.BeginTransaction();
            // 82 slots, one for each procedure parameter filled below; adding a parameter means
            // raising this size too, or its assignment throws IndexOutOfRangeException.
            DbParameter[] orderParams = new DbParameter[82];
            int n = 0;
            // Each OrderItem is read, validated and written in turn. Fields are read relative to
            // the item, so an absent Drug, Lab, Exam or Treatment child simply yields empty
            // strings for its fields.
            foreach (XmlNode nd in orders)
            {
                orderSn = CurXmlNodeValue(nd, "OrderSn");
                parentOrderSn = CurXmlNodeValue(nd, "ParentOrderSn");
                string Ipid = CurXmlNodeValue(nd, "Ipid");
                string Pid = CurXmlNodeValue(nd, "Pid");
                string Creator = CurXmlNodeValue(nd, "Creator");
                string CreateTime = CurXmlNodeValue(nd, "CreateTime");
                string Modifier = CurXmlNodeValue(nd, "Modifier");
                string ModifyTime = CurXmlNodeValue(nd, "ModifyTime");
                string LongFlag = CurXmlNodeValue(nd, "LongFlag");
                orderType = CurXmlNodeValue(nd, "OrderType");
                string OrderClass = CurXmlNodeValue(nd, "OrderClass");//医嘱分类
                //tc	膳食医嘱
                //CK	出库医嘱
                //HZ	护理医嘱
                //JC	检查医嘱
                //LS	临时医嘱
                //QT	其他
                //XY	西药医嘱
                //ZT	转床医嘱
                //ZY	中药医嘱
                drugCode = CurXmlNodeValue(nd, "OrderCode");
                string OrderContent = CurXmlNodeValue(nd, "OrderContent");
                string DoctorMemo = CurXmlNodeValue(nd, "DoctorMemo");
                string FrequencyCode = CurXmlNodeValue(nd, "FrequencyCode");
                string FrequencyName = CurXmlNodeValue(nd, "FrequencyName");
                string RoutecyCode = CurXmlNodeValue(nd, "RoutecyCode");
                string RoutecyName = CurXmlNodeValue(nd, "RoutecyName");
                string PrescriptionCount = CurXmlNodeValue(nd, "PrescriptionCount");
                string Duration = CurXmlNodeValue(nd, "Duration");
                string DurationUnit = CurXmlNodeValue(nd, "DurationUnit");
                string StartTime = CurXmlNodeValue(nd, "StartTime");
                string IntendingStopTime = CurXmlNodeValue(nd, "IntendingStopTime");
                string StopTime = CurXmlNodeValue(nd, "StopTime");
                string SubmitTime = CurXmlNodeValue(nd, "SubmitTime");
                string SubmitId = CurXmlNodeValue(nd, "SubmitId");
                string SubmitName = CurXmlNodeValue(nd, "SubmitName");
                string StopId = CurXmlNodeValue(nd, "StopId");
                string StopName = CurXmlNodeValue(nd, "StopName");
                string AffirmTime = CurXmlNodeValue(nd, "AffirmTime");
                string AffirmId = CurXmlNodeValue(nd, "AffirmId");
                string AffirmName = CurXmlNodeValue(nd, "AffirmName");
                string FirstExecuteTime = CurXmlNodeValue(nd, "FirstExecuteTime");
                string FirstExecuteId = CurXmlNodeValue(nd, "FirstExecuteId");
                string FirstExecuteName = CurXmlNodeValue(nd, "FirstExecuteName");
                string AffirmStopTime = CurXmlNodeValue(nd, "AffirmStopTime");
                string AffirmStopId = CurXmlNodeValue(nd, "AffirmStopId");
                string AffirmStopName = CurXmlNodeValue(nd, "AffirmStopName");
                string IsSubOrder = CurXmlNodeValue(nd, "IsSubOrder");
                string IsEmergency = CurXmlNodeValue(nd, "IsEmergency");
                string InfantName = CurXmlNodeValue(nd, "InfantName");
                string CreateDeptID = CurXmlNodeValue(nd, "CreateDeptID");
                string TypeProperty = CurXmlNodeValue(nd, "TypeProperty");
                string FirstNum = CurXmlNodeValue(nd, "FirstNum");
                string DrugDeptCode = CurXmlNodeValue(nd, "DrugDeptCode");
                string DecoctionNum = CurXmlNodeValue(nd, "DecoctionNum");
                
                // Drug sub-element fields; for orders without a Drug element these all pass
                // through as empty strings.
                string NarcoticDrugClassCode = CurXmlNodeValue(nd, "Drug/NarcoticDrugClassCode");
                string AntibioticClassCode = CurXmlNodeValue(nd, "Drug/AntibioticClassCode");
                string SelfDrug = CurXmlNodeValue(nd, "Drug/SelfDrug");
                string DrugSpec = CurXmlNodeValue(nd, "Drug/DrugSpec");
                string DecoctionCode = CurXmlNodeValue(nd, "Drug/DecoctionCode");
                string DecoctionName = CurXmlNodeValue(nd, "Drug/DecoctionName");
                string RouteCode = CurXmlNodeValue(nd, "Drug/RouteCode");
                string RouteName = CurXmlNodeValue(nd, "Drug/RouteName");
                Dose = CurXmlNodeValue(nd, "Drug/Dose");
                DoseUnitCode = CurXmlNodeValue(nd, "Drug/DoseUnitCode");
                string IsSelfFlag = CurXmlNodeValue(nd, "Drug/IsSelfFlag");
                string SkinTest = CurXmlNodeValue(nd, "Drug/SkinTest");
                string SkinTestRESULT = CurXmlNodeValue(nd, "Drug/SkinTestRESULT");
                string SkinTestopId = CurXmlNodeValue(nd, "Drug/SkinTestopId");
                string SkinTestopName = CurXmlNodeValue(nd, "Drug/SkinTestopName");
                string SkinTestTime = CurXmlNodeValue(nd, "Drug/SkinTestTime");
                string DosageFormCode = CurXmlNodeValue(nd, "Drug/DosageFormCode");
                string DrugType = CurXmlNodeValue(nd, "Drug/DrugType");
                string DrugQty = CurXmlNodeValue(nd, "Drug/DrugQty");
                
                string PSID00 = CurXmlNodeValue(nd, "Drug/PSID00");
                string PSMC00 = CurXmlNodeValue(nd, "Drug/PSMC00");
                string SampleCode = CurXmlNodeValue(nd, "Lab/SampleCode");
                string IsUrgent = CurXmlNodeValue(nd, "Lab/IsUrgent");
                string PerformedDeptCode = CurXmlNodeValue(nd, "Lab/PerformedDeptCode");
                string AcqDeptCode = CurXmlNodeValue(nd, "Lab/AcqDeptCode");
                
                // IsSelfFlag is taken from the first of Drug, Lab, Exam and Treatment that holds a
                // non-empty value; the fallback checks are spread below in that order.
                if (IsSelfFlag == "")
                {
                    IsSelfFlag = CurXmlNodeValue(nd, "Lab/IsSelfFlag");
                }
                string ExamCode = CurXmlNodeValue(nd, "Exam/ExamCode");
                string ExamOrderCode = CurXmlNodeValue(nd, "Exam/ExamOrderCode");

                // For exam orders (type JC) the Exam department replaces the Lab one outright,
                // even when the Exam value is empty; the Treatment fallback further down then
                // fills it if it is still empty.
                if (orderType == "JC")
                {
                    PerformedDeptCode = CurXmlNodeValue(nd, "Exam/PerformedDeptCode");
                }

                string ExamItemCode = CurXmlNodeValue(nd, "Exam/ExamItem/ExamItemCode");
                if (IsSelfFlag == "")
                {
                    IsSelfFlag = CurXmlNodeValue(nd, "Exam/IsSelfFlag");
                }
                // Dose, DoseUnitCode and PerformedDeptCode fall back to the Treatment section only
                // when the earlier sections left them empty. Example: a treatment order with no
                // Drug element gets its Dose from Treatment/Dose.
                if (Dose == "")
                {
                    Dose = CurXmlNodeValue(nd, "Treatment/Dose");
                }
                if (DoseUnitCode == "")
                {
                    DoseUnitCode = CurXmlNodeValue(nd, "Treatment/DoseUnitCode");
                }
                if (PerformedDeptCode == "")
                {
                    PerformedDeptCode = CurXmlNodeValue(nd, "Treatment/PerformedDeptCode");
                }
                if (IsSelfFlag == "")
                {
                    IsSelfFlag = CurXmlNodeValue(nd, "Treatment/IsSelfFlag");
                }
                //诊断
                string ChiefComplaint = CurXmlNodeValue(nd, "Exam/ChiefComplaint");
                string HistorySummary = CurXmlNodeValue(nd, "Exam/HistorySummary");
                string IsCPP = CurXmlNodeValue(nd, "IsCPP");

                // Validation runs per item after its fields are read and returns at the first
                // failure. Items already sent to the procedure in this request stay in the open
                // transaction and the commit is never reached; the finally block still closes the
                // connection.
                if (Flag == "")
                {
                    return "<HtcpoeMessage><Response ServiceName = 'SERVICEORDERCHANGE '><Success>1</Success><Description>" +
                     "医嘱的操作标志(Flag)不能为空" + "</Description></Response></HtcpoeMessage>";
                }

                if (orderSn == "")
                {
                    return "<HtcpoeMessage><Response ServiceName = 'SERVICEORDERCHANGE '><Success>1</Success><Description>" +
                     "医嘱号(OrderSn)不能为空" + "</Description></Response></HtcpoeMessage>";
                }

                if (parentOrderSn == "")
                {
                    return "<HtcpoeMessage><Response ServiceName = 'SERVICEORDERCHANGE '><Success>1</Success><Description>" +
                     "父医嘱号(ParentOrderSn)不能为空" + "</Description></Response></HtcpoeMessage>";
                }

                if (Ipid == "")
                {
                    return "<HtcpoeMessage><Response ServiceName = 'SERVICEORDERCHANGE '><Success>1</Success><Description>" +
                     "住院流水号(Ipid)不能为空" + "</Description></Response></HtcpoeMessage>";
                }

                if (LongFlag == "")
                {
                    return "<HtcpoeMessage><Response ServiceName = 'SERVICEORDERCHANGE '><Success>1</Success><Description>" +
                     "长临标志(LongFlag)不能为空" + "</Description></Response></HtcpoeMessage>";
                }

                // Transfer-bed orders (type ZT) are the only ones allowed without an OrderCode.
                if (drugCode == "" && orderType != "ZT")
                {
                    return "<HtcpoeMessage><Response ServiceName = 'SERVICEORDERCHANGE '><Success>1</Success><Description>" +
                     "医嘱代码(OrderCode)不能为空" + "</Description></Response></HtcpoeMessage>";
                }
                // The body runs exactly once: the break after a successful call and the return in
                // the catch both leave it.
                for (int i = 1; i <= 1; i++)
                {
                    // Drops references to the previous item's parameter objects before new ones
                    // are created; the command's own parameter list is cleared separately before
                    // reuse.
                    Array.Clear(orderParams, 0, orderParams.Length);
                    orderParams[0] = new OracleParameter("P_Flag", OracleType.Char);//操作标志
                    orderParams[1] = new OracleParameter("P_UserId", OracleType.Char);//操作工号
                    orderParams[2] = new OracleParameter("P_UserName", OracleType.Char);//操作工号姓名
                    orderParams[3] = new OracleParameter("P_OrderSn", OracleType.Char);//医嘱号
                    orderParams[4] = new OracleParameter("P_ParentOrderSn", OracleType.Char);//父医嘱号
                    orderParams[5] = new OracleParameter("P_Ipid", OracleType.Char);//住院流水号
                    orderParams[6] = new OracleParameter("P_Pid", OracleType.Char);//门诊流水号
                    orderParams[7] = new OracleParameter("P_Creator", OracleType.Char);//申请医生编号
                    orderParams[8] = new OracleParameter("P_CreateTime", OracleType.Char);//申请医生签名时间
                    orderParams[9] = new OracleParameter("P_Modifier", OracleType.Char);//修改者
                    orderParams[10] = new OracleParameter("P_ModifyTime", OracleType.Char);//修改时间
                    orderParams[11] = new OracleParameter("P_LongFlag", OracleType.Char);//长临标记
                    orderParams[12] = new OracleParameter("P_OrderType", OracleType.Char);//医嘱类型
                    orderParams[13] = new OracleParameter("P_OrderClass", OracleType.Char);//医嘱分类
                    orderParams[14] = new OracleParameter("P_OrderCode", OracleType.Char);//医嘱号
                    orderParams[15] = new OracleParameter("P_OrderContent", OracleType.Char);//医嘱协议内容
                    orderParams[16] = new OracleParameter("P_DoctorMemo", OracleType.Char);//开给患者看的描述
                    orderParams[17] = new OracleParameter("P_FrequencyCode", OracleType.Char);//频次代码
                    orderParams[18] = new OracleParameter("P_FrequencyName", OracleType.Char);//频次名称
                    orderParams[19] = new OracleParameter("P_RoutecyCode", OracleType.Char);//医嘱用法代码
                    orderParams[20] = new OracleParameter("P_RoutecyName", OracleType.Char);//医嘱用法名称
                    orderParams[21] = new OracleParameter("P_PrescriptionCount", OracleType.Char);//处方张数
                    orderParams[22] = new OracleParameter("P_Duration", OracleType.Char);//医嘱执行时间
                    orderParams[23] = new OracleParameter("P_DurationUnit", OracleType.Char);//医嘱执行单位(时间单位)
                    orderParams[24] = new OracleParameter("P_StartTime", OracleType.Char);//医嘱开始时间
                    orderParams[25] = new OracleParameter("P_IntendingStopTime", OracleType.Char);//医嘱预停时间
                    orderParams[26] = new OracleParameter("P_StopTime", OracleType.Char);//医嘱停止时间
                    orderParams[27] = new OracleParameter("P_SubmitTime", OracleType.Char);//医嘱提交时间
                    orderParams[28] = new OracleParameter("P_SubmitId", OracleType.Char);//医嘱提交医生编号
                    orderParams[29] = new OracleParameter("P_SubmitName", OracleType.Char);//医嘱提交医生姓名
                    orderParams[30] = new OracleParameter("P_StopId", OracleType.Char);//医嘱停止医生编号
                    orderParams[31] = new OracleParameter("P_StopName", OracleType.Char);//医嘱停止医生姓名
                    orderParams[32] = new OracleParameter("P_AffirmTime", OracleType.Char);//开始时间目睹时间
                    orderParams[33] = new OracleParameter("P_AffirmId", OracleType.Char);//开始时间目睹人工号
                    orderParams[34] = new OracleParameter("P_AffirmName", OracleType.Char);//开始时间目睹人姓名
                    orderParams[35] = new OracleParameter("P_FirstExecuteTime", OracleType.Char);//第一次执行时间
                    orderParams[36] = new OracleParameter("P_FirstExecuteId", OracleType.Char);//第一次执行者编号
                    orderParams[37] = new OracleParameter("P_FirstExecuteName", OracleType.Char);//第一次执行者姓名
                    orderParams[38] = new OracleParameter("P_AffirmStopTime", OracleType.Char);//医嘱停止目睹时间
                    orderParams[39] = new OracleParameter("P_AffirmStopId", OracleType.Char);//医嘱停止目睹者工号
                    orderParams[40] = new OracleParameter("P_AffirmStopName", OracleType.Char);//医嘱停止目睹者姓名
                    orderParams[41] = new OracleParameter("P_IsSubOrder", OracleType.Char);//是否子医嘱
                    orderParams[42] = new OracleParameter("P_IsEmergency", OracleType.Char);//是否急救
                    orderParams[43] = new OracleParameter("P_CreateDeptID", OracleType.Char);//医生病区编号
                    orderParams[44] = new OracleParameter("P_InfantName", OracleType.Char);//新生儿名
                    orderParams[45] = new OracleParameter("P_NarcoticDrugClassCode", OracleType.Char);//麻醉药品标识
                    orderParams[46] = new OracleParameter("P_AntibioticClassCode", OracleType.Char);//抗菌药物级别
                    orderParams[47] = new OracleParameter("P_SelfDrug", OracleType.Char);//自备药品标志
                    orderParams[48] = new OracleParameter("P_DrugSpec", OracleType.Char);//药品规格
                    orderParams[49] = new OracleParameter("P_DecoctionCode", OracleType.Char);//煎制方式代码
                    orderParams[50] = new OracleParameter("P_DecoctionName", OracleType.Char);//煎制方式名称
                    orderParams[51] = new OracleParameter("P_RouteCode", OracleType.Char);//用药途径代码
                    orderParams[52] = new OracleParameter("P_RouteName", OracleType.Char);//用药途径名称
                    orderParams[53] = new OracleParameter("P_Dose", OracleType.Char);//药品总量
                    orderParams[54] = new OracleParameter("P_DoseUnitCode", OracleType.Char);//药品总量单位代码
                    orderParams[55] = new OracleParameter("P_IsSelfFlag", OracleType.Char);//项目来源(药占比)
                    orderParams[56] = new OracleParameter("P_SkinTest", OracleType.Char);//是否需要皮试
                    orderParams[57] = new OracleParameter("P_SkinTestRESULT", OracleType.Char);//皮试结果
                    orderParams[58] = new OracleParameter("P_SkinTestopId", OracleType.Char);//皮试操作员
                    orderParams[59] = new OracleParameter("P_SkinTestopName", OracleType.Char);//皮试操作者名称
                    orderParams[60] = new OracleParameter("P_SkinTestTime", OracleType.Char);//皮试时间
                    orderParams[61] = new OracleParameter("P_DosageFormCode", OracleType.Char);//药品剂型代码
                    orderParams[62] = new OracleParameter("P_DrugType", OracleType.Char);//药品来源(厂家)代码
                    orderParams[63] = new OracleParameter("P_BZ0000", OracleType.Char);//备注
                    orderParams[64] = new OracleParameter("P_DrugQty", OracleType.Char);//药品基本数量
                    orderParams[65] = new OracleParameter("P_SampleCode", OracleType.Char);//标本代码
                    orderParams[66] = new OracleParameter("P_IsUrgent", OracleType.Char);//是否紧急医嘱
                    orderParams[67] = new OracleParameter("P_PerformedDeptCode", OracleType.Char);//执行科室
                    orderParams[68] = new OracleParameter("P_ExamCode", OracleType.Char);//检查项目代码
                    orderParams[69] = new OracleParameter("P_ExamOrderCode", OracleType.Char);//检查项目代码
                    orderParams[70] = new OracleParameter("P_ExamItemCode", OracleType.Char);//检查项目代码
                    orderParams[71] = new OracleParameter("P_LSH000", OracleType.Char);//临时序列号
                    orderParams[72] = new OracleParameter("P_PSID00", OracleType.Char);//药品厂家编号
                    orderParams[73] = new OracleParameter("P_PSMC00", OracleType.Char);//药品厂家名称
                    orderParams[74] = new OracleParameter("P_AcqDeptCode", OracleType.Char);//病理科室
                    orderParams[75] = new OracleParameter("P_TypeProperty", OracleType.Char);//处方类型
                    orderParams[76] = new OracleParameter("P_FirstNum", OracleType.Char);//初始贴数
                    orderParams[77] = new OracleParameter("P_DrugDeptCode", OracleType.Char);//药品库房出库科室
                    orderParams[78] = new OracleParameter("P_DecoctionNum", OracleType.Char);//煎药袋数量
                    orderParams[79] = new OracleParameter("P_ChiefComplaint", OracleType.Char);//主诉
                    orderParams[80] = new OracleParameter("P_HistorySummary", OracleType.Char);//病史
                    orderParams[81] = new OracleParameter("P_IsCPP", OracleType.Char);//是否路径外医嘱
                    orderParams[0].Value = Flag;
                    orderParams[1].Value = UserId;
                    orderParams[2].Value = UserName;
                    orderParams[3].Value = orderSn;
                    orderParams[4].Value = parentOrderSn;
                    orderParams[5].Value = Ipid;
                    orderParams[6].Value = Pid;
                    orderParams[7].Value = Creator;
                    orderParams[8].Value = CreateTime;
                    orderParams[9].Value = Modifier;
                    orderParams[10].Value = ModifyTime;
                    orderParams[11].Value = LongFlag;
                    orderParams[12].Value = orderType;
                    orderParams[13].Value = OrderClass;
                    orderParams[14].Value = drugCode;
                    orderParams[15].Value = OrderContent;
                    orderParams[16].Value = DoctorMemo;
                    orderParams[17].Value = FrequencyCode;
                    orderParams[18].Value = FrequencyName;
                    orderParams[19].Value = RoutecyCode;
                    orderParams[20].Value = RoutecyName;
                    orderParams[21].Value = PrescriptionCount;
                    orderParams[22].Value = Duration;
                    orderParams[23].Value = DurationUnit;
                    orderParams[24].Value = StartTime;
                    orderParams[25].Value = IntendingStopTime;
                    orderParams[26].Value = StopTime;
                    orderParams[27].Value = SubmitTime;
                    orderParams[28].Value = SubmitId;
                    orderParams[29].Value = SubmitName;
                    orderParams[30].Value = StopId;
                    orderParams[31].Value = StopName;
                    orderParams[32].Value = AffirmTime;
                    orderParams[33].Value = AffirmId;
                    orderParams[34].Value = AffirmName;
                    orderParams[35].Value = FirstExecuteTime;
                    orderParams[36].Value = FirstExecuteId;
                    orderParams[37].Value = FirstExecuteName;
                    orderParams[38].Value = AffirmStopTime;
                    orderParams[39].Value = AffirmStopId;
                    orderParams[40].Value = AffirmStopName;
                    orderParams[41].Value = IsSubOrder;
                    orderParams[42].Value = IsEmergency;
                    orderParams[43].Value = CreateDeptID;
                    orderParams[44].Value = InfantName;
                    orderParams[45].Value = NarcoticDrugClassCode;
                    orderParams[46].Value = AntibioticClassCode;
                    orderParams[47].Value = SelfDrug;
                    orderParams[48].Value = DrugSpec;
                    orderParams[49].Value = DecoctionCode;
                    orderParams[50].Value = DecoctionName;
                    orderParams[51].Value = RouteCode;
                    orderParams[52].Value = RouteName;
                    orderParams[53].Value = Dose;
                    orderParams[54].Value = DoseUnitCode;
                    orderParams[55].Value = IsSelfFlag;
                    orderParams[56].Value = SkinTest;
                    orderParams[57].Value = SkinTestRESULT;
                    orderParams[58].Value = SkinTestopId;
                    orderParams[59].Value = SkinTestopName;
                    orderParams[60].Value = SkinTestTime;
                    orderParams[61].Value = DosageFormCode;
                    orderParams[62].Value = DrugType;
                    // The remark parameter P_BZ0000 is always sent as an empty string.
                    orderParams[63].Value = "";
                    orderParams[64].Value = DrugQty;
                    orderParams[65].Value = SampleCode;
                    orderParams[66].Value = IsUrgent;
                    orderParams[67].Value = PerformedDeptCode;
                    orderParams[68].Value = ExamCode;
                    orderParams[69].Value = ExamOrderCode;
                    orderParams[70].Value = ExamItemCode;
                    // Every row of the request carries the same batch number, and the same value
                    // is passed again to SP_BLJK_BQYZINSERT after the loop.
                    orderParams[71].Value = lsnum;
                    orderParams[72].Value = PSID00;
                    orderParams[73].Value = PSMC00;
                    orderParams[74].Value = AcqDeptCode;
                    orderParams[75].Value = TypeProperty;
                    orderParams[76].Value = FirstNum;
                    orderParams[77].Value = DrugDeptCode;
                    orderParams[78].Value = DecoctionNum;
                    orderParams[79].Value = ChiefComplaint;
                    orderParams[80].Value = HistorySummary;
                    orderParams[81].Value = IsCPP;
                    orderCmd.Transaction = transaction;
                    // n counts the items sent so far; comparing it with the item count decides
                    // when to commit.
                    n++;
                    try
                    {
                        orderCmd.CommandType = CommandType.StoredProcedure;
                        orderCmd.Transaction = transaction;
                        orderCmd.Parameters.Clear();

                        // Parameters are added to the command in array order, each cast back to
                        // OracleParameter.
                        foreach (DbParameter parameter in orderParams)
                        {
                            OracleParameter resultParameter = (OracleParameter)parameter;
                            orderCmd.Parameters.Add(resultParameter);
                        }
                        orderCmd.ExecuteNonQuery();
                        // Success and Description are overwritten for each row, so after the loop
                        // they describe the last row until the branches below replace them.
                        Success = "0";
                        Description = "只写入中间表成功";

                        // Commits only after the last OrderItem has run, so all rows of one
                        // request commit together. Example: with three items the commit happens on
                        // the third pass, when n becomes 3.
                        if (n == orders.Count)
                        {
                            transaction.Commit();
                        }
                        break;
                    }
                    catch (OracleException e)
                    {
                        // A database error on any row returns at once with the Oracle message;
                        // earlier rows of this request are left uncommitted by this method.
                        Success = "1";
                        Description = e.Message;
                        return "<HtcpoeMessage><Response ServiceName = 'SERVICEORDERCHANGE '><Success>1</Success><Description>" + Description +
                                 "</Description></Response></HtcpoeMessage>";
                    }
                }
            }
            // With no OrderItem elements the loop never runs and nothing is written; the reply
            // reports Success 1 with a no-matching-data text that includes the Flag.
            if (orders.Count == 0)
            {
                Success = "1";
                Description = "没有找到满足" + Flag + "的数据!";
            }
            else
            {
                // For Flag tj a second procedure runs with the batch number once the rows have
                // been sent; any other Flag reports success straight after the loop.
                if (Flag == "tj")
                {
                    DbParameter[] orderParams1 = new DbParameter[1];
                    // Here the batch number is bound as Float, matching the float field it comes
                    // from.
                    orderParams1[0] = new OracleParameter("P_LSH000", OracleType.Float);//P_LSH000
                    orderParams1[0].Value = lsnum;
                    OracleCommand orderCmd1 = new OracleCommand("SP_BLJK_BQYZINSERT", orderConn);
                    try
                    {
                        orderCmd1.CommandType = CommandType.StoredProcedure;
                        orderCmd1.Transaction = transaction;
                        orderCmd1.Parameters.Add(orderParams1[0]);
                        orderCmd1.ExecuteNonQuery();
                        Success = "0";
                        Description = "成功";
                    }
                    catch (OracleException e)
                    {
                        // A failure of the second call is reported with Success 1 and the Oracle
                        // message but does not return early, so the connection is still closed
                        // below.
                        Success = "1";
                        Description = e.Message;
                    }
                }
                else
                {
                    Success = "0";
                    Description = "成功";
                }
            }
            if (orderConn.State == ConnectionState.Open)
            {
                orderConn.Close();
            }
        }
        catch (OracleException e)
        {
            // Only OracleException is caught here; XML and conversion errors go up to
            // OrderProcess, which wraps them in its own failure reply.
            Success = "1";
            Description = e.Message;
        }
        finally
        {
            // Runs on every path, including the early returns; closing a connection that is
            // already closed does nothing.
            if (orderConn != null) { orderConn.Close(); }
        }
        return "<HtcpoeMessage><Response ServiceName = 'SERVICEORDERCHANGE '><Success>" + Success + "</Success><Description>" +
                 Description + "</Description></Response></HtcpoeMessage>";
    }
    /// <summary>
    /// 住院病人诊断
    /// </summary>
    /// <param name="Request">xml消息体</param>
    /// <returns>返回xml</returns>
    public string UpdatePatientDiagnose(string Request)
    {
        // Defaults describe the no-data outcome: if no row is executed and committed, the reply
        // keeps Success 1 with the no-data text.
        string Success = "1";
        string Description = "无数据";
        int zdrqc = 0;
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(Request);
            // Ipid and Pid are both required; the early returns send back a validation message
            // without opening a connection.
            string Ipid = XmlNodeValue(doc, "HtcpoeMessage/Patient/Ipid");
            string Pid = XmlNodeValue(doc, "HtcpoeMessage/Patient/Pid");
            if (Ipid == "") { Ipid = "0"; Description = "病人ID不能为空"; return "<HtcpoeMessage><Response ServiceName='SERVICEDIAGNOSE'><Success>1</Success><Description>" + Description + "</Description></Response></HtcpoeMessage>"; }
            if (Pid == "") { Pid = "0"; Description = "住院流水不能为空"; return "<HtcpoeMessage><Response ServiceName='SERVICEDIAGNOSE'><Success>1</Success><Description>" + Description + "</Description></Response></HtcpoeMessage>"; }
            // The chief complaint is read once from the header and sent with every diagnosis row.
            string ChiefComplaint = XmlNodeValue(doc, "HtcpoeMessage/ChiefComplaint");

            XmlNodeList diagnoses = doc.SelectNodes("//DiagnoseItem");

            string strConn = OracleDataAccess.GetConnectionString();
            // The using block disposes the connection even on the early returns from inside the
            // loop; one transaction covers all rows of the request.
            using (OracleConnection diagnoseConn = new OracleConnection(strConn))
            {
                diagnoseConn.Open();
                OracleCommand diagnoseCmd = new OracleCommand("SP_BLJK_UpdatePatientDiagnose", diagnoseConn);
                OracleTransaction transaction = diagnoseConn.BeginTransaction();
                DbParameter[] diagnoseParams = new DbParameter[15];
                // Total number of diagnosis items, sent with each row as part of a
                // position-of-total text.
                int diagnoseNum = diagnoses.Count;


                foreach (XmlNode diagnosenode in diagnoses)
                {
                    string ZDLB00 = CurXmlNodeValue(diagnosenode, "DiagnoseClass");
                    string ICD000 = CurXmlNodeValue(diagnosenode, "DiagnoseCode");
                    string ZDMC00 = CurXmlNodeValue(diagnosenode, "DiagnoseName");
                    // DiagnoseDate is split by position: the first 8 characters go to the date
                    // parameter and the next 8 to the time parameter. A value shorter than 16
                    // characters makes Substring throw, which the outer catch turns into a failure
                    // reply with the exception message.
                    string zdrq = CurXmlNodeValue(diagnosenode, "DiagnoseDate").Substring(0, 8);
                    string zdsj = CurXmlNodeValue(diagnosenode, "DiagnoseDate").Substring(8, 8);
                    string SJBZ00 = CurXmlNodeValue(diagnosenode, "SuspectedInd");
                    string XKH000 = CurXmlNodeValue(diagnosenode, "Creator");
                    string ZDLX00 = CurXmlNodeValue(diagnosenode, "DiagnoseType");
                    string FZICD0 = CurXmlNodeValue(diagnosenode, "SubDiagnoseCode");
                    string FZMC00 = CurXmlNodeValue(diagnosenode, "SubDiagnoseName");
                    string BRZS00 = ChiefComplaint;
                    // Builds a position-of-total text; the additions run left to right, so the
                    // numbers are added before the dash is joined. Example: for the third of four
                    // items zdrqc is 2 and the text is 3-4.
                    string COUNT0 = zdrqc  + 1 + "-" + diagnoseNum;
                    string ZLXG00 = CurXmlNodeValue(diagnosenode, "TreatResult");

                    Array.Clear(diagnoseParams, 0, diagnoseParams.Length);
                    // The two ids are declared Int32 and receive the string values read from the
                    // message.
                    diagnoseParams[0] = new OracleParameter("ad_ZYID00", OracleType.Int32);//<!-- 病人ID -->
                    diagnoseParams[1] = new OracleParameter("ad_BRID00", OracleType.Int32);//<!--病人住院流水号，差item:pid-->
                    diagnoseParams[2] = new OracleParameter("as_ZDLB00", OracleType.Char);//<!-- ZDLB00诊断类别 -->
                    diagnoseParams[3] = new OracleParameter("as_ICD000", OracleType.Char);//<!-- ICD000疾病编码 -->
                    diagnoseParams[4] = new OracleParameter("as_ZDMC00", OracleType.Char);//<!-- ZDMC00疾病名称 -->
                    diagnoseParams[5] = new OracleParameter("as_ZDRQ00", OracleType.Char);//<!-- ZDRQ00诊断日期 -->
                    diagnoseParams[6] = new OracleParameter("as_ZDSJ00", OracleType.Char);//<!-- ZDSJ00诊断时间 -->
                    diagnoseParams[7] = new OracleParameter("as_YZBZ00", OracleType.Char);//<!-- YZBZ00确诊或疑似标记 -->
                    diagnoseParams[8] = new OracleParameter("as_XKH000", OracleType.Char);//<!-- XKH000医生工号 -->
                    diagnoseParams[9] = new OracleParameter("as_ZDLX00", OracleType.Char);//<!-- ZDLX00诊断类型 -->
                    diagnoseParams[10] = new OracleParameter("as_FZBM00", OracleType.Char);//<!-- FZBM00附诊病名编码 -->
                    diagnoseParams[11] = new OracleParameter("as_FZMC00", OracleType.Char);//<!-- FZMC00附诊疾病名称 -->
                    diagnoseParams[12] = new OracleParameter("as_BRZS00", OracleType.Char);//<!-- BRZS00病人症状 -->
                    diagnoseParams[13] = new OracleParameter("as_COUNT0", OracleType.Char);//<!--诊断条目数量-->
                    diagnoseParams[14] = new OracleParameter("as_ZLXG00", OracleType.Char);//<!-- ZLXG00治疗效果 -->
                    diagnoseParams[0].Value = Ipid;
                    diagnoseParams[1].Value = Pid;
                    diagnoseParams[2].Value = ZDLB00;
                    diagnoseParams[3].Value = ICD000;
                    diagnoseParams[4].Value = ZDMC00;
                    diagnoseParams[5].Value = zdrq;
                    diagnoseParams[6].Value = zdsj;
                    diagnoseParams[7].Value = SJBZ00;
                    diagnoseParams[8].Value = XKH000;
                    diagnoseParams[9].Value = ZDLX00;
                    diagnoseParams[10].Value = FZICD0;
                    diagnoseParams[11].Value = FZMC00;
                    diagnoseParams[12].Value = BRZS00;
                    diagnoseParams[13].Value = COUNT0;
                    diagnoseParams[14].Value = ZLXG00;

                    diagnoseCmd.Transaction = transaction;
                    try
                    {
                        diagnoseCmd.CommandType = CommandType.StoredProcedure;
                        diagnoseCmd.Transaction = transaction;
                        diagnoseCmd.Parameters.Clear();
                        diagnoseCmd.Parameters.AddRange(diagnoseParams);
                        diagnoseCmd.ExecuteNonQuery();
                    }
                    catch (OracleException e)
                    {
                        // A failed row returns immediately; rows already executed in this request
                        // are left uncommitted by this method because the commit below is not
                        // reached.
                        Success = "1";
                        Description = e.Message;
                        return "<HtcpoeMessage><Response ServiceName = 'SERVICEDIAGNOSE'><Success>1</Success><Description>" + Description +
                                "</Description></Response></HtcpoeMessage>";
                    }

                    // zdrqc counts the rows executed; it numbers the next row and decides whether
                    // to commit.
                    zdrqc++;
                }


                // When the message has no DiagnoseItem but does carry a chief complaint, one row
                // is still written with every diagnosis field empty and only the complaint filled,
                // so the complaint is stored on its own.
                if (zdrqc == 0 && ChiefComplaint != "")
                {
                    //把剩余部分放到病人诊断中
                    Array.Clear(diagnoseParams, 0, diagnoseParams.Length);
                    diagnoseParams[0] = new OracleParameter("ad_ZYID00", OracleType.Int32);//<!-- 病人ID -->
                    diagnoseParams[1] = new OracleParameter("ad_BRID00", OracleType.Int32);//<!--病人住院流水号，差item:pid-->
                    diagnoseParams[2] = new OracleParameter("as_ZDLB00", OracleType.Char);//<!-- ZDLB00诊断类别 -->
                    diagnoseParams[3] = new OracleParameter("as_ICD000", OracleType.Char);//<!-- ICD000疾病编码 -->
                    diagnoseParams[4] = new OracleParameter("as_ZDMC00", OracleType.Char);//<!-- ZDMC00疾病名称 -->
                    diagnoseParams[5] = new OracleParameter("as_ZDRQ00", OracleType.Char);//<!-- ZDRQ00诊断日期 -->
                    diagnoseParams[6] = new OracleParameter("as_ZDSJ00", OracleType.Char);//<!-- ZDSJ00诊断时间 -->
                    diagnoseParams[7] = new OracleParameter("as_YZBZ00", OracleType.Char);//<!-- YZBZ00确诊或疑似标记 -->
                    diagnoseParams[8] = new OracleParameter("as_XKH000", OracleType.Char);//<!-- XKH000医生工号 -->
                    diagnoseParams[9] = new OracleParameter("as_ZDLX00", OracleType.Char);//<!-- ZDLX00诊断类型 -->
                    diagnoseParams[10] = new OracleParameter("as_FZBM00", OracleType.Char);//<!-- FZBM00附诊病名编码 -->
                    diagnoseParams[11] = new OracleParameter("as_FZMC00", OracleType.Char);//<!-- FZMC00附诊疾病名称 -->
                    diagnoseParams[12] = new OracleParameter("as_BRZS00", OracleType.Char);//<!-- BRZS00病人症状 -->
                    diagnoseParams[13] = new OracleParameter("as_COUNT0", OracleType.Char);//<!--诊断条目数量-->
                    diagnoseParams[14] = new OracleParameter("as_ZLXG00", OracleType.Char);//<!-- ZLXG00治疗效果 -->
                    diagnoseParams[0].Value = Ipid;//<!-- 病人ID -->
                    diagnoseParams[1].Value = Pid;//<!--病人住院流水号，差item:pid-->
                    diagnoseParams[2].Value = "";//<!-- ZDLB00诊断类别 -->
                    diagnoseParams[3].Value = "";//<!-- ICD000疾病编码 -->
                    diagnoseParams[4].Value = "";//<!-- ZDMC00疾病名称 -->
                    diagnoseParams[5].Value = "";//<!-- ZDRQ00诊断日期 -->
                    diagnoseParams[6].Value = "";//<!-- ZDSJ00诊断时间 -->
                    diagnoseParams[7].Value = "";//<!-- YZBZ00确诊或疑似标记 -->
                    diagnoseParams[8].Value = "";//<!-- XKH000医生工号 -->
                    diagnoseParams[9].Value = "";//<!-- ZDLX00诊断类型 -->
                    diagnoseParams[10].Value = "";//<!-- FZBM00附诊病名编码 -->
                    diagnoseParams[11].Value = "";//<!-- FZMC00附诊疾病名称 -->
                    diagnoseParams[12].Value = ChiefComplaint;//<!-- BRZS00病人症状 -->
                    // With no items both numbers are zero, so this row's count text is 0-0; unlike
                    // the per-item text there is no +1 here.
                    diagnoseParams[13].Value = zdrqc  + "-" + diagnoseNum;//<!--诊断条目数量-->
                    diagnoseParams[14].Value = "";//<!-- ZLXG00治疗效果 -->

                    diagnoseCmd.Transaction = transaction;
                    try
                    {
                        diagnoseCmd.CommandType = CommandType.StoredProcedure;
                        diagnoseCmd.Parameters.Clear();

                        diagnoseCmd.Parameters.AddRange(diagnoseParams);
                        diagnoseCmd.ExecuteNonQuery();
                    }
                    catch (OracleException e)
                    {
                        Success = "1";
                        Description = e.Message;
                        return "<HtcpoeMessage><Response ServiceName = 'SERVICEDIAGNOSE'><Success>1</Success><Description>" + Description +
                                "</Description></Response></HtcpoeMessage>";
                    }
                    zdrqc++;
                }

                // Commits only if at least one row was executed; with no items and no chief
                // complaint nothing is committed and the no-data defaults are returned.
                if (zdrqc >0)
                {
                    transaction.Commit();
                    Description = "成功";
                    Success = "0";
                }
                
                if (diagnoseConn.State == ConnectionState.Open)
                {
                    diagnoseConn.Close();
                }
            }
        }
        catch (Exception e)
        {
            // Any exception, including XML parse errors and short DiagnoseDate values, becomes a
            // Success 1 reply carrying the exception message.
            return "<HtcpoeMessage><Response ServiceName='SERVICEDIAGNOSE'><Success>1</Success><Description>" + e.Message +
                  "</Description></Response></HtcpoeMessage>";
        }

        return "<HtcpoeMessage><Response ServiceName='SERVICEDIAGNOSE'><Success>" + Success + "</Success><Description>" +
                 Description + "</Description></Response></HtcpoeMessage>";
    }
    /// <summary>
    /// 同步诊疗组
    /// </summary>
    /// <param name="Request"></param>
    /// <returns></returns>
    public string updateDoctorGroup(string Request)
    {
        // Success and Description start empty; with no Group elements the loop never runs and the
        // reply carries an empty Success element.
        string Success = "";
        string Description = "";
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(Request);

            XmlNodeList group = null;
            XmlNodeList groupDetail = null;
            // Every Group element at any depth is synchronised in document order, each in its own
            // transaction.
            group = doc.SelectNodes("//Group");
            int groupNum = group.Count;
            string lsh = "0";
            string strConn = OracleDataAccess.GetConnectionString();
            using (OracleConnection oConn = new OracleConnection(strConn))
            {
                oConn.Open();
                // Two procedures share the connection: one writes the group row and one writes
                // each doctor in it. Both commands are reused and their parameters rebuilt every
                // time.
                OracleCommand groupCmd = new OracleCommand("SP_BLJK_YSZ000_UPDATE", oConn);
                OracleCommand groupDetailCmd = new OracleCommand("SP_BLJK_YSZMX0_UPDATE", oConn);
                DbParameter[] groupParams = new DbParameter[7];
                DbParameter[] groupDetailParams = new DbParameter[6];
                foreach (XmlNode groupnode in group)
                {
                    // A new transaction per group: groups committed earlier in the request stay
                    // committed when a later group fails and returns.
                    OracleTransaction transaction = oConn.BeginTransaction();
                    lsh = "0";
                    string GroupId = CurXmlNodeValue(groupnode, "GroupId");
                    string GroupName = CurXmlNodeValue(groupnode, "GroupName");
                    string DeptId = CurXmlNodeValue(groupnode, "DeptId");
                    string GroupFlag = CurXmlNodeValue(groupnode, "GroupFlag");
                    Array.Clear(groupParams, 0, groupParams.Length);
                    // as_CODE00 and as_MESSAGE are outputs; the sizes 10 and 1000 set how much
                    // text the provider accepts back from them.
                    groupParams[0] = new OracleParameter("as_FLAG00", OracleType.VarChar);
                    groupParams[1] = new OracleParameter("as_YSZMC0", OracleType.VarChar);
                    groupParams[2] = new OracleParameter("ad_KSBH00", OracleType.VarChar);
                    groupParams[3] = new OracleParameter("as_WBZID0", OracleType.VarChar);
                    groupParams[4] = new OracleParameter("as_FZRBH0", OracleType.VarChar);
                    groupParams[5] = new OracleParameter("as_CODE00", OracleType.VarChar, 10);
                    groupParams[6] = new OracleParameter("as_MESSAGE", OracleType.VarChar, 1000);
                    groupParams[0].Value = GroupFlag;
                    groupParams[1].Value = GroupName;
                    groupParams[2].Value = DeptId;
                    groupParams[3].Value = GroupId;
                    // The as_FZRBH0 parameter is always sent empty.
                    groupParams[4].Value = "";
                    groupParams[5].Direction = ParameterDirection.Output;
                    groupParams[6].Direction = ParameterDirection.Output;
                    try
                    {
                        groupCmd.Transaction = transaction;
                        groupCmd.CommandType = CommandType.StoredProcedure;
                        groupCmd.Parameters.Clear();
                        groupCmd.Parameters.AddRange(groupParams);
                        groupCmd.ExecuteNonQuery();
                        // The procedure reports its own outcome: a code of 0 means accepted, and
                        // any other code is treated as failure with as_MESSAGE as the reason.
                        Success = groupCmd.Parameters["as_CODE00"].Value.ToString();
                        Description = groupCmd.Parameters["as_MESSAGE"].Value.ToString();
                        if (Success != "0")
                        {
                            transaction.Rollback();
                            return "<HtcpoeMessage><Response ServiceName = 'SERVICEDOCTORGROUP'><Success>1</Success><Description>诊疗组同步过程异常！" + Description +
                            "</Description></Response></HtcpoeMessage>";
                        }
                        else
                        {
                            // On success the message output is kept as lsh and passed as ad_YSZID0
                            // to every detail row of this group; lsh is reset to 0 at the start of
                            // each group.
                            lsh = Description;
                        }
                    }
                    catch (Exception e)
                    {
                        transaction.Rollback();
                        return "<HtcpoeMessage><Response ServiceName = 'SERVICEDOCTORGROUP'><Success>1</Success><Description>诊疗组同步过程异常！" + e.Message +
                            "</Description></Response></HtcpoeMessage>";
                    }
                    // Relative XPath: only GroupDetail elements under the current group, at any
                    // depth.
                    groupDetail = groupnode.SelectNodes(".//GroupDetail");
                    foreach (XmlNode groupDetailnode in groupDetail)
                    {
                        string DoctorId = CurXmlNodeValue(groupDetailnode, "DoctorId");
                        // Detail entries without a DoctorId are skipped without any error.
                        if (!string.IsNullOrEmpty(DoctorId))
                        {
                            groupDetailCmd.Transaction = transaction;
                            groupDetailCmd.CommandType = CommandType.StoredProcedure;
                            Array.Clear(groupDetailParams, 0, groupDetailParams.Length);
                            groupDetailParams[0] = new OracleParameter("ad_YSZID0", OracleType.VarChar);
                            groupDetailParams[1] = new OracleParameter("ad_KSBH00", OracleType.VarChar);
                            groupDetailParams[2] = new OracleParameter("as_WBZID0", OracleType.VarChar);
                            groupDetailParams[3] = new OracleParameter("as_YSBH00", OracleType.VarChar);
                            groupDetailParams[4] = new OracleParameter("as_CODE00", OracleType.VarChar, 10);
                            groupDetailParams[5] = new OracleParameter("as_MESSAGE", OracleType.VarChar, 1000);
                            try
                            {
                                groupDetailParams[0].Value = lsh;
                                groupDetailParams[1].Value = DeptId;
                                groupDetailParams[2].Value = GroupId;
                                groupDetailParams[3].Value = DoctorId;
                                groupDetailParams[4].Direction = ParameterDirection.Output;
                                groupDetailParams[5].Direction = ParameterDirection.Output;
                                groupDetailCmd.Parameters.Clear();
                                groupDetailCmd.Parameters.AddRange(groupDetailParams);
                                groupDetailCmd.ExecuteNonQuery();
                                Success = groupDetailCmd.Parameters["as_CODE00"].Value.ToString();
                                Description = groupDetailCmd.Parameters["as_MESSAGE"].Value.ToString();
                                // A non-zero detail code rolls back this group's header and the
                                // doctors written so far for it, then returns.
                                if (Success != "0")
                                {
                                    transaction.Rollback();
                                    return "<HtcpoeMessage><Response ServiceName = 'SERVICEDOCTORGROUP'><Success>1</Success><Description>诊疗组同步医生过程异常！" + Description +
                                    "</Description></Response></HtcpoeMessage>";
                                }
                            }
                            catch (Exception e)
                            {
                                transaction.Rollback();
                                return "<HtcpoeMessage><Response ServiceName = 'SERVICEDOCTORGROUP'><Success>1</Success><Description>诊疗组同步医生过程异常！" + e.Message +
                                    "</Description></Response></HtcpoeMessage>";
                            }
                        }
                    }
                    // Commits the group with all its doctors; Success and Description are reset so
                    // that, after the last group, the reply reports 0 with an empty description.
                    transaction.Commit();
                    Success = "0";
                    Description = "";
                }
            }
        }
        catch (Exception e)
        {
            // Covers XML parse errors and connection failures; transactions already committed for
            // earlier groups are not affected.
            return "<HtcpoeMessage><Response ServiceName = 'SERVICEDOCTORGROUP'><Success>1</Success><Description>调用接口异常！" + e.Message +
                               "</Description></Response></HtcpoeMessage>";
        }
        return "<HtcpoeMessage><Response ServiceName='SERVICEDOCTORGROUP'><Success>" + Success + "</Success><Description>" +
                 Description + "</Description></Response></HtcpoeMessage>";
    }

    /// <summary>
    /// 库存查询
    /// </summary>
    /// <param name="Request"></param>
    /// <returns></returns>
    public string StockCheck(string Request)
    {
        // Runs the stock check as the SQL function SF_BLJK_StocKcheck inside a query instead of
        // through a procedure; the function's text result encodes the status in its first
        // character.
        string Success = "1";
        string Description = "";
        string Tmp = "";
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(Request);
            string ypbm = XmlNodeValue(doc, "HtcpoeMessage/Drug/DrugCode");
            string sl = XmlNodeValue(doc, "HtcpoeMessage/Drug/Dose");
            string zyid = XmlNodeValue(doc, "HtcpoeMessage/Drug/Ipid");
            // An empty Ipid is sent as 0.
            if (zyid == "") { zyid = "0"; }
            // The :placeholders are bound by QueryWithParameters, so the three values go to the
            // database as parameters, not as SQL text.
            string Sql = "select SF_BLJK_StocKcheck(:YPBM00,:YPSL00,:ZYID00) RESULT  from dual";
            DataTable dt = QueryWithParameters(Sql, new OracleParameter("YPBM00", ypbm), new OracleParameter("YPSL00", sl), new OracleParameter("ZYID00", zyid));
            // A select from dual returns one row, so row 0 exists whenever the query succeeds.
            DataRow dr = dt.Rows[0];
            Tmp = dr["RESULT"].ToString();
            // The first character is the status and the rest the message. Example: a result of
            // 1xyz gives Success 1 and Description xyz; a result starting with 0 gives Success 0
            // and an empty Description. An empty result makes Substring throw, reported by the
            // catch below.
            Success = dr["RESULT"].ToString().Substring(0, 1);
            if (Success == "1")
            {
                Description = Tmp.Remove(0, 1);
            }

        }
        catch (Exception e)
        {
            return "<HtcpoeMessage><Response ServiceName='SERVICESTOCKVERIFY'><Success>1</Success><Description>" + e.Message +
                    "</Description></Response></HtcpoeMessage>";
        }
        return "<HtcpoeMessage><Response ServiceName='SERVICESTOCKVERIFY'><Success>" + Success + "</Success><Description>" +
                 Description + "</Description></Response></HtcpoeMessage>";
    }

    /// <summary>
    /// 库存销量查询(调整为存储过程的形式)
    /// </summary>
    /// <param name="Request"></param>
    /// <returns></returns>
    public string StockCheckP(string Request)
    {
        // Same stock check as StockCheck, done through the SP_BLJK_StocKcheck procedure with an
        // output parameter, inside a transaction committed after the call.
        string Success = "1";
        string Description = "";
        string Tmp = "";
        OracleConnection Conn = null;
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            doc.LoadXml(Request);
            string ypbm = XmlNodeValue(doc, "HtcpoeMessage/Drug/DrugCode");
            string sl = XmlNodeValue(doc, "HtcpoeMessage/Drug/Dose");
            string zyid = XmlNodeValue(doc, "HtcpoeMessage/Drug/Ipid");

            // An empty Ipid is sent as 0.
            if (zyid == "") { zyid = "0"; }

            string strConn = OracleDataAccess.GetConnectionString();
            Conn = new OracleConnection(strConn);
            Conn.Open();
            OracleCommand Cmd = new OracleCommand("SP_BLJK_StocKcheck", Conn);
            OracleTransaction transaction = Conn.BeginTransaction();
            DbParameter[] Params = new DbParameter[4];
            Params[0] = new OracleParameter("as_YPBM00", OracleType.Char);//<!-- 药品编码 -->
            Params[1] = new OracleParameter("ad_YPSL00", OracleType.Char);//<!-- 药品数量 -->
            Params[2] = new OracleParameter("ad_ZYID00", OracleType.Char);//<!-- 病人ID -->
            // The result comes back through this output parameter, up to 1000 characters, as a
            // one-character status followed by a message.
            Params[3] = new OracleParameter("as_RESULT", OracleType.VarChar, 1000);//<!-- 返回值 -->
            Params[3].Direction = ParameterDirection.Output;
            Params[0].Value = ypbm;
            Params[1].Value = sl;
            Params[2].Value = zyid;
            Cmd.Transaction = transaction;
            try
            {
                Cmd.CommandType = CommandType.StoredProcedure;
                Cmd.Transaction = transaction;
                Cmd.Parameters.Clear();

                foreach (DbParameter parameter in Params)
                {
                    OracleParameter resultParameter = (OracleParameter)parameter;
                    Cmd.Parameters.Add(resultParameter);
                }
                Cmd.ExecuteNonQuery();
                // Trimmed before the status is taken, so leading spaces do not become the status
                // character.
                Tmp = Cmd.Parameters["AS_RESULT"].Value.ToString().Trim();
                Success = Tmp.Substring(0, 1);
                // Committed before the status is checked, so whatever the procedure wrote is kept
                // whether it reports 0 or 1.
                transaction.Commit();
                if (Success == "1")
                {
                    Description = Tmp.Remove(0, 1);
                }
            }
            catch (OracleException e)
            {
                // Only Oracle errors are caught here; an empty result makes Substring throw
                // ArgumentOutOfRangeException, which reaches the outer catch instead, with the
                // commit skipped.
                Success = "1";
                Description = e.Message;
                return "<HtcpoeMessage><Response ServiceName = 'SERVICESTOCKVERIFY '><Success>1</Success><Description>" + Description +
                        "</Description></Response></HtcpoeMessage>";

            }
            // Sets Description on every successful call, so a status of 0 also reports the message
            // text after the status character.
            Description = Tmp.Remove(0, 1);

        }
        catch (Exception e)
        {
            return "<HtcpoeMessage><Response ServiceName='SERVICESTOCKVERIFY'><Success>1</Success><Description>" + e.Message +
                    "</Description></Response></HtcpoeMessage>";
        }
        finally
        {
            // Closes the connection on all paths, including the early returns.
            if (Conn != null) { Conn.Close(); }
        }
        return "<HtcpoeMessage><Response ServiceName='SERVICESTOCKVERIFY'><Success>" + Success + "</Success><Description>" +
                 Description + "</Description></Response></HtcpoeMessage>";
    }

    /// <summary>
    /// 更新HIS中医嘱的皮试结果,暂时只处理药品医嘱
    /// </summary>
    /// <param name="Request"></param>
    /// <returns></returns>
    public string OrderSkinTest(string Request)
    {
        // Writes skin-test results back for each OrderItem; each item gets its own transaction,
        // committed straight after its call.
        string Success = "1";
        string Description = "";
        OracleConnection Conn = null;

        try
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(Request);

            string strConn = OracleDataAccess.GetConnectionString();
            Conn = new OracleConnection(strConn);
            Conn.Open();
            // The named routine is run as a stored procedure with seven inputs and no output read
            // back.
            OracleCommand Cmd = new OracleCommand("SF_BLJK_PSJGQR", Conn);
            XmlNodeList orders = doc.SelectNodes("//OrderItem");
            DbParameter[] Params = new DbParameter[7];
            foreach (XmlNode nd in orders)
            {

                string Ipid = CurXmlNodeValue(nd, "Ipid");
                string orderSn = CurXmlNodeValue(nd, "OrderSn");
                // Read from a lowercase drugCode element, unlike the other item fields.
                string drugCode = CurXmlNodeValue(nd, "drugCode");
                string skinTestResult = CurXmlNodeValue(nd, "SkinTestResult");
                string skinTestopId = CurXmlNodeValue(nd, "SkinTestOpId");
                string skinTestopName = CurXmlNodeValue(nd, "SkinTestOpName");
                string skinTestTime = CurXmlNodeValue(nd, "SkinTestTime");

                    // Required fields are checked per item; a failure returns at once, while items
                    // processed before it are already committed.
                    if (orderSn == "")
                    {
                        return "<HtcpoeMessage><Response ServiceName = 'SERVICESKINTEST '><Success>1</Success><Description>" +
                         "医嘱号(OrderSn)不能为空" + "</Description></Response></HtcpoeMessage>";
                    }

                    if (skinTestResult == "")
                    {
                        return "<HtcpoeMessage><Response ServiceName = 'SERVICESKINTEST '><Success>1</Success><Description>" +
                         "皮试结果(SkinTestResult)不能为空" + "</Description></Response></HtcpoeMessage>";
                    }

                    if (skinTestopId == "")
                    {
                        return "<HtcpoeMessage><Response ServiceName = 'SERVICESKINTEST '><Success>1</Success><Description>" +
                         "皮试员工号(SkinTestOpId)不能为空" + "</Description></Response></HtcpoeMessage>";
                    }

                    Array.Clear(Params, 0, Params.Length);
                    Params[0] = new OracleParameter("ad_ZYID00", OracleType.Char);//YIZHU00
                    Params[1] = new OracleParameter("as_YZID00", OracleType.Char);//住院病人预嘱ID 
                    Params[2] = new OracleParameter("as_YPBM00", OracleType.Char);//目前仅兼容药品，检验等暂不考虑 
                    Params[3] = new OracleParameter("as_PSJG00", OracleType.Char);//药品皮试结果 
                    Params[4] = new OracleParameter("as_PSYGH0", OracleType.Char);//药品皮试医生编号 
                    Params[5] = new OracleParameter("as_PSYGXM", OracleType.Char);//药品皮试医生姓名 
                    Params[6] = new OracleParameter("as_PSRQ00", OracleType.Char);//药品皮试时间 
                    Params[0].Value = Ipid;
                    Params[1].Value = orderSn;
                    Params[2].Value = drugCode;
                    Params[3].Value = skinTestResult;
                    Params[4].Value = skinTestopId;
                    Params[5].Value = skinTestopName;
                    Params[6].Value = skinTestTime;
                    // A transaction is begun per item, only after its parameters are built.
                    OracleTransaction transaction = Conn.BeginTransaction();
                    Cmd.Transaction = transaction;
                    try
                    {
                        Cmd.CommandType = CommandType.StoredProcedure;
                        Cmd.Transaction = transaction;
                        Cmd.Parameters.Clear();
                        foreach (DbParameter parameter in Params)
                        {
                            OracleParameter resultParameter = (OracleParameter)parameter;
                            Cmd.Parameters.Add(resultParameter);
                        }

                        Cmd.ExecuteNonQuery();
                        transaction.Commit();
                        Success = "0";
                        // The reply reflects the last item; with no OrderItem elements it keeps
                        // Success 1 and an empty Description.
                        Description = "只写入中间表成功";
                    }
                    catch (OracleException e)
                    {
                        Success = "1";
                        Description = e.Message;
                        return "<HtcpoeMessage><Response ServiceName = 'SERVICESKINTEST '><Success>1</Success><Description>" + Description +
                                "</Description></Response></HtcpoeMessage>";
                    }
            }
        }
        catch (OracleException e)
        {
            // Only Oracle errors are caught here; an XML parse error escapes to OrderProcess,
            // which turns it into its own failure reply.
            Success = "1";
            Description = e.Message;
        }
        finally
        {
            if (Conn != null) { Conn.Close(); }
        }

        return "<HtcpoeMessage><Response ServiceName = 'SERVICESKINTEST '><Success>" + Success + "</Success><Description>" +
                Description + "</Description></Response></HtcpoeMessage>";
    }
    /// <summary>
    /// 查询床位信息
    /// </summary>
    /// <param name="Request"></param>
    /// <returns></returns>
    [WebMethod]
    public string QueryBed(string Request)
    {
        // Bed-availability query with its own body/head request shape and a body/response reply
        // that uses RET_CODE and RET_INFO instead of Success and Description.
        string Success = "";
        string Description = "";
        int countnum = 0;
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // Trimmed first, since LoadXml rejects whitespace before an XML declaration.
            Request = Request.Trim();
            doc.LoadXml(Request);
            string userid = XmlNodeValue(doc, "body/head/userid");
            string password = XmlNodeValue(doc, "body/head/password");
            string tran_no = XmlNodeValue(doc, "body/head/tran_no");
            string orgcode = XmlNodeValue(doc, "body/resquest/S00.00.00.02/ORG_CODE");
            string orgcodedz = "";
            string orgname = "";
            string orgsql = "select ORG_CODE,ORG_NAME from QYZX_ORGNAME a,QYZX_ORGDZ0 b where a.ORG_CODE=b.ZXYYID ";
            string resultxml = "";
            // Only the first row of the join is used as the local organisation; if it returns no
            // rows, orgcodedz and orgname keep their initial values.
            DataTable dt = OracleDataAccess.Query(orgsql);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                orgcodedz = dr["ORG_CODE"].ToString();//机构代码
                orgname = dr["ORG_NAME"].ToString();//机构简称
            }
            // The caller's code must equal the local organisation code exactly; a mismatch gets
            // RET_CODE 1 and an illegal-user message before the bed view is read.
            if (orgcode != orgcodedz)
            {
                Success = "1";
                Description = "非法用户操作";
                return "<body><response><ORG_CODE value='" + orgcode + "'><RET_CODE>" + Success + "</RET_CODE><RET_INFO>" + Description + "</RET_INFO><ORG_NAME></ORG_NAME><COUNT>0</COUNT></ORG_CODE></response></body>";
            }
            // Reads every row of the bed-status view with no filter.
            string sql = " select t.* " +
                    " from VW_QYZX_BQCWQK t ";
            DataTable datats = OracleDataAccess.Query(sql);
            if (datats != null && datats.Rows.Count > 0)
            {
                // ORG_NAME and COUNT come from the first row of the view only; each row then adds
                // one BED_INFOR element with ward id, ward name, bed count and free beds.
                resultxml = "<body><response><ORG_CODE value='" + orgcode + "'><RET_CODE>0</RET_CODE><RET_INFO>成功</RET_INFO><ORG_NAME>" + datats.Rows[0]["ORG_NAME"].ToString() + "</ORG_NAME>" +
                        "<COUNT>" + datats.Rows[0]["COUNT"].ToString() + "</COUNT>";
                foreach (DataRow dr in datats.Rows)
                {
                    // countnum tracks how many rows have been appended; the catch adds it to the
                    // error text.
                    countnum++;
                    resultxml = resultxml + "<BED_INFOR><WARD_ID>" + dr["WARD_ID"].ToString() + "</WARD_ID><WARD_NAME>" + dr["WARD_NAME"].ToString() + "</WARD_NAME><BED_NUM>" + dr["BED_NUM"].ToString() + "</BED_NUM><SURPLUS_BED_NUM>" + dr["SURPLUS_BED_NUM"].ToString() + "</SURPLUS_BED_NUM></BED_INFOR>";
                }
                resultxml = resultxml + "</ORG_CODE></response></body>";
                return resultxml;
            }
            else
            {
                // An empty view is not an error: RET_CODE is 0 with a no-data text and COUNT 0,
                // and the organisation name comes from the first lookup.
                Success = "0";
                Description = "查无数据" + countnum.ToString();
                return "<body><response><ORG_CODE value='" + orgcode + "'><RET_CODE>"+Success+"</RET_CODE><RET_INFO>无数据</RET_INFO><COUNT>0</COUNT><ORG_NAME>" + orgname + "</ORG_NAME></ORG_CODE></response></body>";
            }
            
        }
        catch (Exception e)
        {
            // The appended countnum shows how many bed rows had been added before the failure. The
            // ORG_CODE element here has no value attribute.
            return "<body><response><ORG_CODE><RET_CODE>1</RET_CODE><RET_INFO>" + e.Message + countnum.ToString()+ "</RET_INFO><COUNT>0</COUNT><ORG_NAME></ORG_NAME></ORG_CODE></response></body>";
        }
    }

    /// <summary>
    /// {病人余额，药品库存及价格}
    /// </summary>
    /// <param name="Request"></param>
    /// <returns></returns>
    public string HisNewsApply(string Request)
    {
        // Answers a combined lookup: a patient's account balance when PID is given and a drug's
        // retail price in a pharmacy when both DrugCode and StoreCode are given; both parts can
        // end up in one Description.
        string Success = "1";
        string Description = "";
        string Tmp = "";
        string sql;
        DataTable dt;
        string servicename = ""; 
        string PID;
        string ypbm;
        string brxm = "", ypmc = "", yfmc = "";
        string yfbm = "";
        string moneyPart = "";
        string Params = "";
        XmlDocument doc;
        try
        {

            doc = null;

            try
            {
                doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(Request);
            }
            catch (Exception ex)
            {
                // A parse error returns a reply with ServiceName 123, since the real name has not
                // been read yet.
                Description = Params + "<HtcpoeMessage><Response ServiceName=\"123\"><Success>1</Success><Description>读取Requst出错</Description></Response></HtcpoeMessage>";
                return Description;
            }

            try
            {
                servicename = XmlNodeValue(doc, "HtcpoeMessage/Request/ServiceName");
                PID = XmlNodeValue(doc, "HtcpoeMessage/PID");
                ypbm = XmlNodeValue(doc, "HtcpoeMessage/DrugCode");
                yfbm = XmlNodeValue(doc, "HtcpoeMessage/StoreCode");
            }
            catch (Exception ex)
            {
                Description = Params + "<HtcpoeMessage><Response ServiceName=\"123\"><Success>1</Success><Description>XML取值失败</Description></Response></HtcpoeMessage>";
                return Description;
            }




            // Rejects requests with no PID unless both drug and store codes are present. Example:
            // PID empty, DrugCode set and StoreCode empty gives the missing-pharmacy message.
            if (PID == "" && (ypbm == "" || yfbm == ""))
            {
                if (ypbm == "" && yfbm == "")
                {
                    Description = "<HtcpoeMessage><Response ServiceName=\"" + servicename + "\"><Success>" + Success + "</Success><Description>传进来的参数全部为空</Description></Response></HtcpoeMessage>";
                }
                else if (ypbm == "" && yfbm != "")
                {
                    Description = "<HtcpoeMessage><Response ServiceName=\"" + servicename + "\"><Success>" + Success + "</Success><Description>查询药品价格时药品编码不能为空</Description></Response></HtcpoeMessage>";
                }
                else if (ypbm != "" && yfbm == "")
                {
                    Description = "<HtcpoeMessage><Response ServiceName=\"" + servicename + "\"><Success>" + Success + "</Success><Description>查询药品价格时药房编号不能为空</Description></Response></HtcpoeMessage>";
                }
                return Params + Description;
            }

            if (PID != "")
            {
                // The patient must have an account row joined to the patient table; no match ends
                // the request with Success 1.
                sql = "select b.BRXM00 from ZY_BRZHXX A,BM_BRXXB0 b where a.brid00=b.brid00 and  a.BRID00=:BRID00";
                dt = QueryWithParameters(sql, new OracleParameter("BRID00", PID));
                if (dt.Rows.Count == 0)
                {
                    Description = "病人编号" + PID + "没有查到账户！";
                    Description = Params + "<HtcpoeMessage><Response ServiceName=\"" + servicename + "\"><Success>" + Success + "</Success><Description>" + Description + "</Description></Response></HtcpoeMessage>";
                    return Description;
                }
                brxm = dt.Rows[0][0].ToString();
                // The balance comes from the sf_bq_kyje00 function, with null as its first
                // argument and the patient id as the second.
                sql = "select sf_bq_kyje00(null,:BRID00) from dual";
                dt = QueryWithParameters(sql, new OracleParameter("BRID00", PID));
                // The balance text starts the Description.
                moneyPart = "的账户余额：" + dt.Rows[0][0].ToString() + "!";
            }
            // The price part runs only when both codes are present and is appended after any
            // balance text.
            if (ypbm != "" && yfbm != "")
            {
                sql = "select YPMC00 from BM_YD0000 where YPBM00=:YPBM00";
                dt = QueryWithParameters(sql, new OracleParameter("YPBM00", ypbm));
                if (dt.Rows.Count == 0)
                {
                    Description = "药品代码:" + ypbm + "不存在!";
                    Description = "<HtcpoeMessage><Response ServiceName=\"" + servicename + "\"><Success>" + Success + "</Success><Description>" + Description + "</Description></Response></HtcpoeMessage>";
                    Tmp = Params + Description;
                    return Tmp;
                }
                ypmc = dt.Rows[0][0].ToString();
                // The pharmacy is looked up by BH0000, and yfbm is then replaced with that row's
                // BMBH00, which is the value the price view is filtered by.
                sql = "select BMMC00,BMBH00 from BM_BMBM00 where   BH0000=:BH0000";
                dt = QueryWithParameters(sql, new OracleParameter("BH0000", yfbm));
                if (dt.Rows.Count == 0)
                {
                    Description = "药房代码:" + yfbm + "不存在!";
                    Description = Params + "<HtcpoeMessage><Response ServiceName=\"" + servicename + "\"><Success>" + Success + "</Success><Description>" + Description + "</Description></Response></HtcpoeMessage>";
                    return Description;
                }
                yfmc = dt.Rows[0][0].ToString();
                yfbm = dt.Rows[0][1].ToString();
                sql = "select YPMC00,LSJ000 from VW_YF_YPKCXX where YPBM00=:YPBM00 and YFBMBH =:YFBMBH";
                dt = QueryWithParameters(sql, new OracleParameter("YPBM00", ypbm), new OracleParameter("YFBMBH", yfbm));
                if (dt.Rows.Count == 0)
                {
                    // A drug not stocked in that pharmacy is not an error: the text says so and
                    // the reply still reports Success 0.
                    moneyPart = moneyPart + "药品 " + ypmc + " 在药房 " + yfmc + " 没有隶属！";
                }
                else
                {
                    // Retail price from the second column of the first matching row.
                    moneyPart = moneyPart + " 零售价:" + dt.Rows[0][1].ToString();
                }
            }
        }
        catch (Exception ex)
        {
            Description = ex.Message;
            Description = "<HtcpoeMessage><Response ServiceName=\"" + servicename + "\"><Success>" + Success + "</Success><Description>" + Description + "</Description></Response></HtcpoeMessage>";
            Tmp = Params + Description;
            return Tmp;
        }
        // Reached only when no lookup failed; Success becomes 0 and the collected text is the
        // Description.
        Success = "0";
        Description = "<HtcpoeMessage><Response ServiceName=\"" + servicename + "\"><Success>" + Success + "</Success><Description>" + moneyPart + "</Description></Response></HtcpoeMessage>";
        Tmp = Params + Description;
        return Tmp;
    }

    public string GetOtherInfoP(string Request)
    {
        // Runs SP_BLJK_OthersServiceProc for drug price and self-provided drug requests, with the
        // service name itself as the query type, and returns the procedure's result split into
        // status and message.
        string Success = "1";
        string Description = "";
        string Tmp = "";
        string ypbm = "";
        string yfbm = "";
        string zyid = "";
        string PID = "";
        string dygc = "";
        string lsnum = "";
        OracleConnection Conn = null;
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            doc.LoadXml(Request);
            ypbm = XmlNodeValue(doc, "HtcpoeMessage/DrugCode");
            yfbm = XmlNodeValue(doc, "HtcpoeMessage/StoreCode");
            zyid = XmlNodeValue(doc, "HtcpoeMessage/Ipid");
            PID = XmlNodeValue(doc, "HtcpoeMessage/PID");
            dygc = XmlNodeValue(doc, "HtcpoeMessage/Request/ServiceName");
            // Missing Ipid and PID are sent as 0.
            if (zyid == "") { zyid = "0"; }
            if (PID == "") { PID = "0"; }
            string strConn = OracleDataAccess.GetConnectionString();
            Conn = new OracleConnection(strConn);
            Conn.Open();
            // lsnum is a progress marker: each step sets a new letter, and the outer catch appends
            // it to the error text so the failing step can be found. Example: lsnum=i means the
            // procedure returned an empty result, so Substring failed on the next line.
            lsnum = "a";
            OracleCommand Cmd = new OracleCommand("SP_BLJK_OthersServiceProc", Conn);
            OracleTransaction transaction = Conn.BeginTransaction();
            DbParameter[] Params = new DbParameter[7];
            Params[0] = new OracleParameter("ad_ZYID00", OracleType.Char);//<!-- 病人ID,默认值为0 -->
            Params[1] = new OracleParameter("as_YPBM00", OracleType.Char);//<!-- 药品编码 -->
            Params[2] = new OracleParameter("ad_YFBMBH", OracleType.Char);//<!-- 药房编码 -->
            Params[3] = new OracleParameter("ad_BRID00", OracleType.Char);//<!-- 病人流水号 -->
            Params[4] = new OracleParameter("as_DYGC00", OracleType.Char);//<!-- 查询类型，大药柜药品查询为大药柜，药品余额为余额，供应线单剂量转换为线单 -->
            Params[5] = new OracleParameter("as_PARAMS", OracleType.Char);//<!-- 扩展参数 -->
            Params[6] = new OracleParameter("as_RESULT", OracleType.VarChar, 1000);//<!--返回值，格式：错误代码err_code+错误信息err_msg
            Params[6].Direction = ParameterDirection.Output;
            lsnum = "b";
            Params[0].Value = zyid;
            lsnum = "c";
            Params[1].Value = ypbm;
            lsnum = "d";
            Params[2].Value = yfbm;
            lsnum = "e";
            Params[3].Value = PID;
            lsnum = "f";
            Params[4].Value = dygc;
            lsnum = "g";
            // The extension parameter as_PARAMS is always sent empty.
            Params[5].Value = "";
            lsnum = "h";
            Cmd.Transaction = transaction;
            try
            {
                Cmd.CommandType = CommandType.StoredProcedure;
                Cmd.Transaction = transaction;
                Cmd.Parameters.Clear();

                foreach (DbParameter parameter in Params)
                {
                    OracleParameter resultParameter = (OracleParameter)parameter;
                    Cmd.Parameters.Add(resultParameter);
                }
                Cmd.ExecuteNonQuery();
                Tmp = Cmd.Parameters["AS_RESULT"].Value.ToString().Trim();
                // Records the raw result in the marker before it is split, so an error at the next
                // step shows the result text.
                lsnum = "i" + Tmp;
                Success = Tmp.Substring(0, 1);
                lsnum = "j";
                Description = Tmp.Remove(0, 1);

                // The commit comes after the result is split; if splitting throws, the commit is
                // skipped.
                transaction.Commit();
            }
            catch (OracleException e)
            {
                Success = "1";
                Description = e.Message;
                return "<HtcpoeMessage><Response ServiceName = '" + dygc + "'><Success>1</Success><Description>" + Description +
                        "</Description></Response></HtcpoeMessage>";

            }
            Description = Tmp.Remove(0, 1);
        }
        catch (Exception e)
        {
            return "<HtcpoeMessage><Response ServiceName= '" + dygc + "'><Success>1</Success><Description>" + e.Message + " lsnum=" +lsnum+ 
                    "</Description></Response></HtcpoeMessage>";
        }
        finally
        {
            if (Conn != null) { Conn.Close(); }
        }
        return "<HtcpoeMessage><Response ServiceName= '" + dygc + "'><Success>" + Success + "</Success><Description>" +
                 Description + "</Description></Response></HtcpoeMessage>";
    }

    /// <summary>
    /// 记录日志的方法
    /// </summary>
    /// <param name="FunctionName">函数名字</param>
    /// <param name="Parameters">参数</param>
    private void LogSql(string FunctionName, string Parameters)
    {
        // Writes one row to the log table per call: empty text is skipped, longer text is cut by
        // GetString, the id comes from a sequence and the current date and time go into separate
        // text columns.
        string sql = "";
        try
        {
            if (Parameters == "") { return; }

            // Keeps at most 3900 units as counted by GetString, where characters above 0xFF count
            // as 2.
            Parameters = GetString(Parameters, 3900);

            long id = 0;
            sql = " select SQ_BLJK_LOG000_ID0000.nextval from dual ";
            DataTable ids = OracleDataAccess.Query(sql);
            // The id is fetched in its own query before the insert and parsed as a long; a value
            // that does not parse throws FormatException.
            id = long.Parse(ids.Rows[0][0].ToString());

            sql = "insert into BLJK_LOG000(" +
                "ID0000,TRANNO,LOG000,CZRQ00,CZSJ00)   " +
                "values(:ID0000,:TRANNO,:LOG000,:CZRQ00,:CZSJ00)";
            DbParameter[] parameters = new DbParameter[5];
            parameters[0] = new OracleParameter("ID0000", id);
            parameters[1] = new OracleParameter(":TRANNO", FunctionName);
            parameters[2] = new OracleParameter(":LOG000", Parameters);
            // Date as yyyyMMdd and time as HH:mm:ss, each taken from DateTime.Now separately.
            parameters[3] = new OracleParameter(":CZRQ00", System.DateTime.Now.ToString("yyyyMMdd"));
            parameters[4] = new OracleParameter(":CZSJ00", System.DateTime.Now.ToString("HH:mm:ss"));
            OracleDataAccess.ExecuteNoneQuery(sql, parameters);
        }
        catch (OracleException e)
        {
            // Oracle errors are rethrown as a plain Exception with the SQL text appended, which
            // OrderProcess turns into a failure reply for the request log. Other exception types
            // pass through unchanged.
            throw new Exception(e.Message + sql);
        }
    }
    /// <summary>
    /// 检测当前是否可以使用这个服务
    /// </summary>
    /// <param name="FunctionNo">执行的函数名字,尽量采用英文,参照开发文档</param>
    /// <returns></returns>
    private string CheckSYXQ(string FunctionNo)
    {
        // Asks the database whether a function may be used: SF_BLJK_SYXQCHECK returns text in
        // which 0 means allowed. The method returns an empty string when allowed and otherwise the
        // returned text or an error message, so callers test for empty rather than for 0.
        string result = "";
        try
        {

            string hisConn = OracleDataAccess.GetConnectionString();
            DbParameter[] Params = new DbParameter[2];
            Params[0] = new OracleParameter("AS_FUNCTION", OracleType.Char);
            Params[1] = new OracleParameter("AS_RESULT", OracleType.VarChar, 1000);
            Params[1].Direction = ParameterDirection.Output;
            Params[0].Value = FunctionNo;
            using (OracleConnection Conn = new OracleConnection(hisConn))
            {
                Conn.Open();
                OracleCommand Cmd = new OracleCommand("SF_BLJK_SYXQCHECK", Conn);
                OracleTransaction transaction = Conn.BeginTransaction();
                Cmd.Transaction = transaction;
                try
                {
                    Cmd.CommandType = CommandType.StoredProcedure;
                    Cmd.Transaction = transaction;
                    Cmd.Parameters.Clear();

                    foreach (DbParameter parameter in Params)
                    {
                        OracleParameter resultParameter = (OracleParameter)parameter;
                        Cmd.Parameters.Add(resultParameter);
                    }
                    Cmd.ExecuteNonQuery();
                    // Trimmed so that a padded result still compares equal to 0 below.
                    result = Cmd.Parameters["AS_RESULT"].Value.ToString().Trim();
                    transaction.Commit();
                }
                catch (OracleException e)
                {
                    // Errors are returned as the result text rather than thrown, so they read as a
                    // refusal.
                    result = e.Message;
                }
            }
        }
        catch (Exception e)
        {
            result = e.Message;
        }
        if (result == "0")//说HIS返回没有问题
        {
            result = "";
        }
        return result;
    }

    /// <summary>
    /// 返回XML节点中的Innertext值
    /// </summary>
    /// <param name="doc">源XML文档内容</param>
    /// <param name="path">节点位置</param>
    /// <returns>节点中InnterText 的值</returns>
    private string XmlNodeValue(XmlDocument doc, string path)
    {
        // A missing node makes SelectSingleNode return null and the InnerText access throw; the
        // catch turns that, and any invalid XPath, into an empty string, so callers cannot tell a
        // missing element from an empty one.
        string strResult = string.Empty;
        try
        {
            XmlNode node = doc.SelectSingleNode(path);
            strResult = node.InnerText;
        }
        catch (Exception ex)
        {
            strResult = "";
        }
        return strResult;
    }
    /// <summary>
    /// Same as XmlNodeValue but evaluates the path relative to the given node, which is how
    /// per-item fields are read inside the OrderItem, DiagnoseItem and Group loops.
    /// </summary>
    private string CurXmlNodeValue( XmlNode xn, string path)
    {
        string strResult = string.Empty;
        try
        {
            
            strResult = xn.SelectSingleNode(path).InnerText;
        }
        catch (Exception ex)
        {
            strResult = "";
        }
        return strResult;
    }
    /// <summary>
    /// 保存服务返回信息到文件
    /// </summary>
    /// <param name="logstr"></param>
    private void SaveToFile(string logstr)
    {
        // Only a call that finds the file absent writes to it: it creates the file and writes one
        // time-stamped line. Once the file exists, each later call writes the line to the console
        // instead and returns.
        StreamWriter sw;
        if (File.Exists("c:\\orderLog.txt"))
        {
            DateTime dt = System.DateTime.Now;
            Console.WriteLine(dt.ToString() + ":" + logstr);
            return;
        }
        else
        {
            sw = File.CreateText("c:\\orderLog.txt");
        }
        try
        {
            sw.WriteLine(System.DateTime.Now.ToString() + ":" + logstr);
            sw.Close();
        }
        finally
        {
            // Dispose after Close has no further effect on a closed writer; it releases the writer
            // when WriteLine throws before Close runs.
            if (sw != null)
                sw.Dispose();

        }
    }

    /// <summary>
    /// Cuts a string to a width budget: characters above 0xFF count 2 and all others 1, and the cut
    /// falls before the character that would exceed the budget.
    /// </summary>
    private string GetString(string str, int len)
    {
        string NewStr = string.Empty;
        // The quick check uses the Default encoding's byte count; only when that exceeds len is
        // the per-character count walked.
        int byteCount = System.Text.Encoding.Default.GetByteCount(str);
        int j = str.Length;
        int k = 0;
        int r = 0;
        if (byteCount > len)
        {
            for (int i = 0; i < j; i++)
            {
                if (str[i] > 0xff)
                {
                    k += 2;
                }
                else
                {
                    k++;
                }
                // Example with len 5 and text ab followed by three characters above 0xFF: running
                // totals are 1, 2, 4, then 6 at index 3, which exceeds 5, so r is 3 and the result
                // keeps ab plus one wide character.
                if (k > len)
                {
                    r = i; break;
                }
                else if (k == len)
                {
                    // Landing exactly on len keeps the current character too, so r is one past it.
                    r = i + 1;
                    break;
                }
            }
            if (r >= 0)
            {
                NewStr = str.Substring(0, r);
            }
        }
        else
        {
            NewStr = str;
        }
        return NewStr;
    }

    /// <summary>
    /// 带参数的查询
    /// </summary>
    /// <param name="sql">查询语句</param>
    /// <param name="parameters">参数</param>
    /// <returns>查询结果</returns>
    private DataTable QueryWithParameters(string sql, params OracleParameter[] parameters)
    {
        // Runs a query with named parameters on a fresh connection; Fill opens the closed
        // connection and closes it again, and the using blocks dispose the command and the
        // connection.
        DataTable dt = new DataTable();
        using (OracleConnection conn = new OracleConnection(OracleDataAccess.GetConnectionString()))
        using (OracleCommand cmd = new OracleCommand(sql, conn))
        {
            // The caller's parameter objects are added to this command; their names must match the
            // :placeholders in the SQL.
            cmd.Parameters.AddRange(parameters);
            using (OracleDataAdapter adapter = new OracleDataAdapter(cmd))
            {
                adapter.Fill(dt);
            }
        }
        return dt;
    }
}
