namespace PelroLor.Utils
{
    /// <summary>
    /// 接口返回结果：code 1 成功，0 失败（其它值见 FunctionHelp.CheckOnLine）
    /// </summary>
    public class Result
    {
        public int code { get; set; }
        public string msg { get; set; }
        public object data { get; set; }
        public string time { get; set; }

        public static Result Error(string msg)
        {
            return new Result { code = 0, msg = msg };
        }

        public static Result Success(object data)
        {
            return new Result { code = 1, msg = data as string, data = data };
        }
    }

    /// <summary>
    /// 分页列表
    /// </summary>
    public class PageList
    {
        public int total { get; set; }
        public object data { get; set; }
        public string time { get; set; }
    }
}
