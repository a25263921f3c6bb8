using System;
using System.Text;
using System.Xml;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;
using System.Data.SqlClient;
using System.Timers;
using System.Runtime.InteropServices;

public class OtherTool
{
    #region 加解密数据
   
    #region 加解密指定字串
    [DllImport("EncryptText.dll")]
    public static extern string Encrypt(string input);
    [DllImport("autoUpdateDzbl.dll")]
    public static extern bool AutoUpdate();
    [DllImport("EncryptText.dll")]
    public static extern string Decrypt(string input);
    #endregion


    #endregion

    /// <summary>
    /// 获取本机名称
    /// </summary>
    /// <returns>本机名称</returns>
    public static string GetHostName()
    {
        return System.Net.Dns.GetHostName();
    }

    [System.Runtime.InteropServices.DllImport("kernel32")]
    private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);
    /// <summary>
    /// 读取配置文件
    /// </summary>
    /// <param name="Section">节点</param>
    /// <param name="Key">键名</param>
    /// <param name="filePath">文件路径</param>
    /// <returns></returns>
    public static string ReadValueFromIniFile(string Section, string Key, string filePath)
    {
        // The value is cut to the 255-character buffer. A missing section, key or file yields an
        // empty string, because the default is "".
        StringBuilder temp = new StringBuilder(255);
        GetPrivateProfileString(Section, Key, "", temp, 255, filePath);
        return temp.ToString();
    }

    /// <summary>
    /// 文件是否存在
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <returns>bool值</returns>
    public static bool ExistFile(string filePath)
    {
        return File.Exists(filePath);
    }

    private static System.Random random = new System.Random();

    /// <summary>
    /// 获取随机数（最大9位）
    /// </summary>
    /// <param name="numberCount">随机数位数</param>
    /// <param name="addDate">是否加入系统时间</param>
    /// <returns></returns>
    public static string GetRandomNumber(int numberCount, bool addDate)
    {
        string result = "";
        // Asking for more than 9 digits returns an empty string. A zero or negative count skips
        // the loop, so min is 1 and max is 9.
        if (numberCount > 9)
        {
            return result;
        }
        int min = 1;
        int max = 10;
        int code = 0;
        for (int i = 1; i < numberCount; i++)
        {
            min *= 10;
            max *= 10;
        }
        max--;
        // One Random for every call, so calls made close together don't repeat a seed; it is
        // locked because Random is not thread-safe. Random.Next excludes its upper bound, hence
        // max + 1. With 3 digits, min is 100 and max is 999, so the code is in 100..999.
        lock (random)
        {
            code = random.Next(min, max + 1);
        }

        result = Convert.ToString(code);

        //加入系统时间
        if (addDate)
        {
            // The 14-character timestamp is appended after the digits, so 3 digits with a date
            // give a 17-character string.
            result = result + DateTime.Now.ToString("yyyyMMddHHmmss");
        }
        return result;
    }

    public static string ConvertXmlToString(ref XmlDocument doc)
    {
        MemoryStream mem = new MemoryStream();
        XmlTextWriter writer = new XmlTextWriter(mem, null);
        // The declaration is written before the document's nodes, so it leads the output. A
        // declaration of the document's own is left out: a second one would make the text invalid.
        writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
        foreach (XmlNode node in doc.ChildNodes)
            if (node.NodeType != XmlNodeType.XmlDeclaration)
                node.WriteTo(writer);
        writer.Flush();
        StreamReader sr = new StreamReader(mem, System.Text.Encoding.UTF8);
        // The stream must be rewound after writing, or ReadToEnd returns nothing.
        mem.Position = 0;
        string result = sr.ReadToEnd();
        sr.Close();
        mem.Close();
        return result;
    }

    /// <summary>
    /// 是否是IP地址
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static bool isIpAddress(string s)
    {
        string Pattern = @"^(((2[0-4]\d)|(25[0-5]))|(1\d{2})|([1-9]\d)|(\d))[.](((2[0-4]\d)|(25[0-5]))|(1\d{2})|([1-9]\d)|(\d))[.](((2[0-4]\d)|(25[0-5]))|(1\d{2})|([1-9]\d)|(\d))[.](((2[0-4]\d)|(25[0-5]))|(1\d{2})|([1-9]\d)|(\d))$";
        return Regex.IsMatch(s, Pattern);
    }


    /// <summary>
    /// 取得汉字的拼音缩写汉字，非汉字部分不转换
    /// </summary>
    /// <param name="str">String</param>
    /// <returns>String</returns>
    public static string GetPYString(string str)
    {
        string tempStr = "";
        foreach (char c in str) //从字符串中取出一个字符
        {
            // 0(48)-9(57)[48 - 57]  *(42)-/(47) [42 - 47]  A(65)-Z(90) [65 - 90]  a(97) - z(122) [97 - 122]   !33  ~126 [33 - 126]
            // ( ) （ ）(40,41)(65288,65289）
            if ((c >= 33 && c <= 126) || c == ' ' || c == 65288 || c == 65289)
            {
                // ASCII and full-width parentheses both come out as ASCII "(" and ")".
                if (c == 40 || c == 41 || c == 65288 || c == 65289)
                {
                    if (c == 40 || c == 65288)
                        tempStr += "(";
                    if (c == 41 || c == 65289)
                        tempStr += ")";
                }
                else
                    tempStr += c.ToString();//如果是字母，保持不变
            }
            else
            {
                // Any other character becomes a single initial, or "*" when it has no mapping.
                tempStr += GetPYChar(c.ToString());//否则，转换拼音
            }
        }
        return tempStr;
    }

    /// <summary>
    /// 获取单个汉字的拼音首字母。
    /// </summary>
    /// <param name="c">字符</param>
    /// <returns>拼音</returns>
    public static string GetPYChar(string c)
    {
        // Encoding.Default is the system ANSI code page, so the result depends on the host's
        // locale. Characters encoding to fewer than two bytes get "*".
        byte[] array = System.Text.Encoding.Default.GetBytes(c);
        if (array.Length < 2)
            return ("*");
        // The first two bytes are read big-endian. For example, bytes 200 and 10 give 200*256+10 =
        // 51210, which is at least 50906 and below 51387, so the result is "q".
        int result = array[0] * 256 + array[1];
        // The checks must stay in ascending order, because each band is only bounded above by its
        // own test. Values from 55290 upward fall through to "*".
        if (result < 45217)
            return ("*");
        if (result < 45253)
            return ("a");
        if (result < 45761)
            return ("b");
        if (result < 46318)
            return ("c");
        if (result < 46826)
            return ("d");
        if (result < 47010)
            return ("e");
        if (result < 47297)
            return ("f");
        if (result < 47614)
            return ("g");
        if (result < 48119)
            return ("h");
        if (result < 49062)
            return ("j");
        if (result < 49324)
            return ("k");
        if (result < 49896)
            return ("l");
        if (result < 50371)
            return ("m");
        if (result < 50614)
            return ("n");
        if (result < 50622)
            return ("o");
        if (result < 50906)
            return ("p");
        if (result < 51387)
            return ("q");
        if (result < 51446)
            return ("r");
        if (result < 52218)
            return ("s");
        if (result < 52698)
            return ("t");
        if (result < 52980)
            return ("w");
        if (result < 53689)
            return ("x");
        if (result < 54481)
            return ("y");
        if (result < 55290)
            return ("z");

        return "*";
    }
}
