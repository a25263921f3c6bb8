/// <summary>
/// Holds one reply as string properties grouped into result, patient, card and account details.
/// Each property reads and writes its own private field with no checks or conversion, so whatever a
/// caller assigns is returned unchanged.
/// </summary>
public class Response
{
	/// <summary>
	/// Sets nothing, so every property reads null until a caller assigns it.
	/// </summary>
	public Response()
	{

	}

	#region 响应结果
	
	//响应结果代码
	string resultcode;

	public string ResultCode
	{
		get { return resultcode; }
		set { resultcode = value; }
	}

	//响应结果信息
	string errormsg;

	public string ErrorMsg
	{
		get { return errormsg; }
		set { errormsg = value; }
	}

	#endregion

    #region 患者信息

    //患者ID
    string patientUniqueID;
    public string PatientUniqueID
    {
        get { return patientUniqueID; }
        set { patientUniqueID = value; }
    }

    //出生日期
    string birthday;
    /// <summary>
    /// The birth date is kept as text; this class enforces no date format.
    /// </summary>
    public string Birthday
    {
        get { return birthday; }
        set { birthday = value; }
    }

    //身份证号
    string idCardNo;
    public string IdCardNo
    {
        get { return idCardNo; }
        set { idCardNo = value; }
    }

    //患者姓名
    string patientName;
    public string PatientName
    {
        get { return patientName; }
        set { patientName = value; }
    }

    //性别
    string sex;
    public string Sex
    {
        get { return sex; }
        set { sex = value; }
    }

    #endregion

    #region 卡信息

    //卡号
    string cardNo;
    public string CardNo
    {
        get { return cardNo; }
        set { cardNo = value; }
    }

    //卡状态
    string cardStatus;
    public string CardStatus
    {
        get { return cardStatus; }
        set { cardStatus = value; }
    }

    //卡状态说明
    string cardStatusExplain;
    public string CardStatusExplain
    {
        get { return cardStatusExplain; }
        set { cardStatusExplain = value; }
    }

    #endregion

    #region 账户信息
    //账户号码
    string accNo;
    /// <summary>
    /// The public name is AccdNo although its field is accNo, so callers must use AccdNo.
    /// </summary>
    public string AccdNo
    {
        get { return accNo; }
        set { accNo = value; }
    }

    //KT账户状态
    string accPwdCheck;
    public string AccPwdCheck
    {
        get { return accPwdCheck; }
        set { accPwdCheck = value; }
    }

    //账户状态
    string accStatus;
    public string AccStatus
    {
        get { return accStatus; }
        set { accStatus = value; }
    }

    //账户状态说明
    string accStatusExplain;
    public string AccStatusExplain
    {
        get { return accStatusExplain; }
        set { accStatusExplain = value; }
    }

    //账户余额
    string accBalance;
    /// <summary>
    /// The balance is kept as a string, so turning it into a number is left to the caller.
    /// </summary>
    public string AccBalance
    {
        get { return accBalance; }
        set { accBalance = value; }
    }
    #endregion

}
