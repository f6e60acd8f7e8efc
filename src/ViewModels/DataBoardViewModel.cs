/*
 * Backs the data board: the constructor sets the query window to yesterday, derives the current
 * and previous month strings, prepares empty chart collections and starts RefAll. RefAll fires the
 * order, distribution and designer requests without waiting, then awaits the two monthly income
 * requests in order before starting the twelve-month request. Each request posts start_time and
 * end_time with the logged-in user's post_token, round-trips res.data through JSON into one of the
 * nested classes, and writes the bindable properties. Chart collections are updated inside the
 * application dispatcher, and any failure is turned into a Result.Error whose msg is shown through
 * ShowAlert when code is 0.
 */
using PelroLor.Utils;
using ImTools;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using Microsoft.Expression.Interactivity.Core;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Packaging;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// 数据看板视图模型
    /// </summary>
    class DataBoardViewModel : BindableBase
    {
        /// <summary>
        /// 返工率
        /// </summary>
        private int _ReturnRate = 0;
        public int ReturnRate
        {
            get { return _ReturnRate; }
            set { SetProperty(ref _ReturnRate, value); }
        }
        /// <summary>
        /// 返工单厂家
        /// </summary>
        private string returnFactory;
        public string ReturnFactory
        {
            get { return returnFactory; }
            set { SetProperty(ref returnFactory, value); }
        }
        /// <summary>
        /// 本月
        /// </summary>
        private String curMonth;
        public String CurMonth
        {
            get { return curMonth; }
            set { SetProperty(ref curMonth, value); }
        }
        /// <summary>
        /// 上月
        /// </summary>
        private String lastMonth;
        public String LastMonth
        {
            get { return lastMonth; }
            set { SetProperty(ref lastMonth, value); }
        }
        /// <summary>
        /// 开始日期
        /// </summary>
        private String startTime;
        public String StartTime
        {
            get { return startTime; }
            set { SetProperty(ref startTime, value); }
        }
        /// <summary>
        /// 结束日期
        /// </summary>
        private String endTime;
        public String EndTime
        {
            get { return endTime; }
            set { SetProperty(ref endTime, value); }
        }

        /// <summary>
        /// Holds the order count as text padded to at least four digits by GetOrder.
        /// </summary>
        private string _currentYeild = "";
        /// <summary>
        /// 类型
        /// </summary>
        private OrderNum myNum;
        public OrderNum MyNum
        {
            get { return myNum; }
            set { SetProperty(ref myNum, value); }
        }
        /// <summary>
        /// 报警消息
        /// </summary>
        public ObservableCollection<string> Lables { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> Alarms { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// 订单数
        /// </summary>
        public string CurrentYeild
        {
            get { return _currentYeild; }
            set
            {
                SetProperty(ref _currentYeild, value);
            }
        }


        /// <summary>
        /// 收入最值
        /// </summary> 
        private int yieldMax;
        public int YieldMax
        {
            get { return yieldMax; }
            set { SetProperty(ref yieldMax, value); }
        }
        /// <summary>
        /// 收入步值
        /// </summary>
        private int yieldStep;
        public int YieldStep
        {
            get { return yieldStep; }
            set { SetProperty(ref yieldStep, value); }
        }

       
 
        private ObservableCollection<string> yeildTitle;
        public ObservableCollection<string> YeildTitle
        {
            get { return yeildTitle; }
            set
            {
                SetProperty(ref yeildTitle, value);
            }
        }


        /// <summary>
        /// 临床订单项目分布
        /// </summary>
        private SeriesCollection myDistribute;
        /// <summary>
        /// Holds exactly two stacked series, 全流程 at index 0 and 仅设计 at index 1; GetDistribution
        /// writes to them by index, so their order must stay as built in the constructor.
        /// </summary>
        public SeriesCollection MyDistribute
        {
            get { return myDistribute; }
            set { SetProperty(ref myDistribute, value); }
        }

        /// <summary>
        /// 设计师工作表
        /// </summary> 
        private DesWorks[] myWorks;
        /// <summary>
        /// Replaced by GetDesWorks with at most eight entries, all with a positive total.
        /// </summary>
        public DesWorks[] MyWorks
        {
            get { return myWorks; }
            set { SetProperty(ref myWorks, value); }
        }
        private int maxWorks;
        /// <summary>
        /// Starts at 1000 and is overwritten with the first remaining designer's total when any
        /// designer is left.
        /// </summary>
        public int MaxWorks
        {
            get { return maxWorks; }
            set { SetProperty(ref maxWorks, value); }
        }
        /// <summary>
        /// 订单项目占比
        /// </summary>
        private double _type1;
        /// <summary>
        /// Share of orders that are process orders, as a fraction from 0 to 1; Type2 is the
        /// remainder.
        /// </summary>
        public double Type1
        {
            get { return _type1; }
            set { SetProperty(ref _type1, value); }
        }
        private double _type2;
        public double Type2
        {
            get {  return _type2; }
            set { SetProperty(ref _type2, value); }
        }

        /// <summary>
        /// 临床订单项目名称
        /// </summary>
        public string[] Labels { get; set; }
        public Func<double, string> Formatter { get; set; }

         
        private SeriesCollection stateSeries;
        /// <summary>
        /// Pie slices for the month in CurMonth; StateSeries2 holds those for LastMonth.
        /// </summary>
        public SeriesCollection StateSeries
        {
            get { return stateSeries; }
            set
            {
                SetProperty(ref stateSeries, value);
            }
        } 
       

         
        private SeriesCollection stateSeries2;
        public SeriesCollection StateSeries2
        {
            get { return stateSeries2; }
            set
            {
                SetProperty(ref stateSeries2, value);
            }
        }
        /// <summary>
        /// 12月收入线
        /// </summary>
        /// 
        private ChartValues<ObservableValue> yeildValues1;
        /// <summary>
        /// Monthly self_price points for the trend chart, one per entry returned by GetYearIn;
        /// YeildValues2 holds the matching service_price points.
        /// </summary>
        public ChartValues<ObservableValue> YeildValues1
        {
            get { return yeildValues1; }
            set { SetProperty(ref yeildValues1, value); }
        }

        private ChartValues<ObservableValue> yeildValues2;
        public ChartValues<ObservableValue> YeildValues2
        {
            get { return yeildValues2; }
            set { SetProperty(ref yeildValues2, value); }
        }
        private ChartValues<ObservableValue> yeildValues3;
        public ChartValues<ObservableValue> YeildValues3
        {
            get
            {
                return yeildValues3;
            }
            set
            {
                SetProperty(ref yeildValues3, value);
            }
        }

        /// <summary>
        /// Per-company return counts; total is used as the divisor when GetOrder builds the
        /// return-rate text.
        /// </summary>
        public class ReturnNum
        {
            public string company { get; set; }
            public int num { get; set; }
            public int total { get; set; }
        }

        /// <summary>
        /// Bound from the getOrder response by property name, so the names have to match the JSON
        /// fields.
        /// </summary>
        public class OrderNum
        {
            public ReturnNum[] factory {  get; set; }
            public int order_num { get; set; }
            public int return_num { get; set; }
            public int process_num { get; set; }
            public int design_num { get; set; }
            public int cancel_num { get; set; }
            public int clinic_num { get; set; }
            public int factory_num { get; set; }
            public int designer_num { get; set; }
            public int clinic_total { get; set; }
            public int factory_total { get; set; }
            public int designer_total { get; set; }
        }
        /// <summary>
        /// 临床订单项目分布
        /// </summary>
        public class DistributionNum
        {
            public int gdxf { get; set; }
            public int zzxf { get; set; }
            public int ctmlq { get; set; }
            public int hdxf { get; set; }
            public int szhfw { get; set; }
            public int zj { get; set; }
            public int zzdb { get; set; }
        }
        /// <summary>
        /// Two sets of the seven counts, one for each stacked series in MyDistribute.
        /// </summary>
        public class DistributionData
        {
            public DistributionNum process { get; set; }
            public DistributionNum design { get; set; }
        }
        /// <summary>
        /// One designer's workload; total drives both the filtering and the MaxWorks scale.
        /// </summary>
        public class DesWorks
        {
            public string? id { get; set; }
            public string? name { get; set; }
            public string? nick_name { get; set; }
            public int total { get; set; }
            public int complete { get; set; }
        }

        /// <summary>
        /// One month of income; GetIncome reads a single object and GetYearIn reads an array of
        /// them.
        /// </summary>
        public class Income
        {
            public string month {  get; set; }
            public double design_price { get; set; }
            public double service_price { get; set; }
            public double self_price { get; set; }
        }
        /// <summary>
        /// 加载数据
        /// </summary>
        public DataBoardViewModel()
        {
            //初始化
            DateTime dt1 = DateTime.Now; 
            // The window covers yesterday only, so StartTime and EndTime hold the same yyyy-MM-dd
            // string.
            dt1 = dt1.AddDays(-1);
            StartTime = dt1.ToString("yyyy-MM-dd");
            EndTime = StartTime;
            // The first seven characters of yyyy-MM-dd give the yyyy-MM month string that
            // GetIncome and GetYearIn append "-01" to.
            CurMonth = EndTime.Substring(0, 7);
            dt1 = DateTime.Now;
            dt1 = dt1.AddDays(-1);
            // One month before yesterday; RefAll later recomputes LastMonth from CurMonth the same
            // way.
            dt1 = dt1.AddMonths(-1);
            LastMonth = dt1.ToString("yyyy-MM");
            MaxWorks = 1000;
            StateSeries = new SeriesCollection();
            StateSeries2 = new SeriesCollection();
            // RefAll starts here, before MyDistribute is built below, and GetDistribution indexes
            // MyDistribute[0] and [1].
            FunctionHelp.InvokeAsyncMethod(RefAll);

            //临床订单项目分布
            MyDistribute = new SeriesCollection
            {
                new StackedColumnSeries
                {
                    // Seven zero placeholders, one per entry in Labels, so the columns exist
                    // before data arrives.
                    Values = new ChartValues<double> {0, 0, 0,0,0,0,0},
                    StackMode = StackMode.Values, // this is not necessary, values is the default stack mode
                    Title = "全流程",
                    StrokeThickness=0,
                    DataLabels =true,
                    FontSize=18
                },
                new StackedColumnSeries
                {
                    Values = new ChartValues<double> {0, 0, 0,0,0,0,0},
                    StackMode = StackMode.Values, // this is not necessary, values is the default stack mode
                    Title = "仅设计",
                    StrokeThickness=0,
                    DataLabels =true,
                    FontSize=18
                },
            };
            // Index order here must match the order in which GetDistribution places the seven
            // fields into each series' values.
            Labels = new[] { "固定修复", "种植修复", "活动修复", "种植导板", "纯钛马龙桥","数字化服务","正畸" };
          
        }

        /// <summary>
        /// 刷新所有数据
        /// </summary>
        public async Task<string> RefAll()
        {
            //返回订单数
            _ = FunctionHelp.InvokeAsyncMethod(GetOrder);
            //临床订单项目分布
            _ = FunctionHelp.InvokeAsyncMethod(GetDistribution);
            //设计师每日工单平均
            _ = FunctionHelp.InvokeAsyncMethod(GetDesWorks);
            //当月收益
            CurMonth = EndTime.Substring(0, 7);
            // Awaited so the current month's pie is filled before LastMonth is recomputed and
            // requested.
            _ = await GetIncome(CurMonth,1);
            // Works from the first of the month so that stepping back one month always lands on a
            // valid date.
            DateTime dt = DateTime.Parse(CurMonth+"-01");
            dt = dt.AddMonths(-1);
            LastMonth = dt.ToString("yyyy-MM");
            _ = await GetIncome(LastMonth,0);
            //最近12月收入
            _ = FunctionHelp.InvokeAsyncMethod(GetYearIn);
            return "";
        }
        /// <summary>
        /// 获取订单数量
        /// </summary>
        /// <returns></returns>
        private async Task<string> GetOrder()
        {
            HttpValid.Init();
            string URI = "/api/bill/getOrder";
            int timeout = 30;
            string args; 
            string[] _params = { "start_time", "end_time" };
            // Each of the shared requests sends these two strings as the window; GetIncome and
            // GetYearIn build their own window instead.
            string[] _values = { StartTime,EndTime};
            args = FunctionHelp.f_get_postbody(_params, _values);
            Result? res = null;
            try
            {
                res = HttpValid.HttpPost(URI, LoginInfo.CurrentUser.post_token, args, timeout);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    // Serializing res.data and reading it back turns the loosely typed payload
                    // into the typed class.
                    string _json = JsonConvert.SerializeObject(res.data);
                    MyNum = JsonConvert.DeserializeObject<OrderNum>(_json);
                    // D4 pads with zeros, so 42 orders show as 0042; longer counts are not cut.
                    this.CurrentYeild = string.Format("{0:D4}", MyNum.order_num);
                    this.ReturnRate = 0;
                    if (MyNum.order_num != 0)
                    {
                        // Integer arithmetic truncates to a whole percent: 7 returns of 120 orders
                        // gives 700 / 120 = 5.
                        this.ReturnRate = MyNum.return_num * 100 / MyNum.order_num;
                        StringBuilder sb = new StringBuilder();
                        if (MyNum.return_num > 0 && MyNum.factory != null)
                        {
                            foreach (var node in MyNum.factory)
                            {
                                if (!string.IsNullOrEmpty(node.company))
                                {
                                    // The newline goes only between entries, so the text has no
                                    // leading or trailing break.
                                    if (sb.Length > 0)
                                    {
                                        sb.Append("\n");
                                    }
                                    sb.Append(node.company);
                                    sb.Append("：");
                                    sb.Append(node.num);
                                    sb.Append(",返工率：");
                                    // Same truncating percent per company: 3 of 40 gives 300 / 40
                                    // = 7.
                                    sb.Append(node.num * 100 / node.total);
                                    sb.Append("%");
                                }
                            }
                        }
                        this.ReturnFactory = sb.ToString();
                    }
                    if (MyNum.order_num != 0)
                    {
                        // The percent is truncated before scaling: 37 process orders of 120 gives
                        // 3700 / 120 = 30, then 0.30, and Type2 becomes 0.70.
                        this.Type1 = MyNum.process_num * 100 / MyNum.order_num * 0.01;
                        this.Type2 = 1.00 - Type1;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the post or the JSON handling ends here with the message
                // appended.
                res = Result.Error("获取订单数量失败！" + ex.Message);
            }
            // A code of 0 is treated as a failure and its msg is shown as an alert.
            if (res.code == 0)
            {
                FunctionHelp.ShowAlert(res.msg, 2);
            }
            return "";
        }

        /// <summary>
        /// 临床订单项目分布
        /// </summary>
        /// <returns></returns>
        private async Task<string> GetDistribution()
        {
            HttpValid.Init();
            string URI = "/api/bill/orderDistribution";
            int timeout = 30;
            string args;
            string[] _params = { "start_time", "end_time" };
            string[] _values = { StartTime, EndTime };
            args = FunctionHelp.f_get_postbody(_params, _values);
            Result? res = null;
            try
            {
                res = HttpValid.HttpPost(URI, LoginInfo.CurrentUser.post_token, args, timeout);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    string _json = JsonConvert.SerializeObject(res.data);
                    DistributionData mydsd = JsonConvert.DeserializeObject<DistributionData>(_json);
                    // MyDistribute is bound to the chart, so its series values are replaced on the
                    // dispatcher thread.
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        var stack1 = MyDistribute[0];
                        // The seven fields are placed in the same order as Labels, which is not
                        // the declaration order of DistributionNum.
                        ChartValues<double> value1 = new ChartValues<double> {mydsd.process.gdxf, mydsd.process.zzxf, mydsd.process.hdxf,mydsd.process.zzdb,
                                                                mydsd.process.ctmlq,mydsd.process.szhfw,mydsd.process.zj};
                        stack1.Values = value1;
                        var stack2 = MyDistribute[1];

                        ChartValues<double> value2 = new ChartValues<double> { mydsd.design.gdxf, mydsd.design.zzxf, mydsd.design.hdxf, mydsd.design.zzdb,
                                                                            mydsd.design.ctmlq,mydsd.design.szhfw,mydsd.design.zj};
                        stack2.Values = value2;
                    }));
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取订单项目分布失败！" + ex.Message);
            }
            if (res.code == 0)
            {
                FunctionHelp.ShowAlert(res.msg, 2);
            }
            return "";
        }

        /// <summary>
        /// 查询设计师工作
        /// </summary>
        /// <returns></returns>
        private async Task<string> GetDesWorks()
        {
            HttpValid.Init();
            string URI = "/api/bill/designerWorks";
            int timeout = 30;
            string args;
            string[] _params = { "start_time", "end_time" };
            string[] _values = { StartTime, EndTime };
            args = FunctionHelp.f_get_postbody(_params, _values);
            Result? res = null;
            try
            {
                res = HttpValid.HttpPost(URI, LoginInfo.CurrentUser.post_token, args, timeout);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    string _json = JsonConvert.SerializeObject(res.data);
                    MyWorks = JsonConvert.DeserializeObject<DesWorks[]>(_json);
                    // Walking from the end keeps the indices still to visit valid after each
                    // RemoveAt, which returns a new array that is assigned back.
                    for (int i = MyWorks.Length - 1; i >= 0; i--)
                    {
                        // Drops every index of eight or more and every entry whose total is zero
                        // or less; with ten entries where entry 3 has total 0, indices 9, 8 and 3
                        // go and seven remain.
                        if(i >= 8 || MyWorks[i].total <= 0)
                        {
                            MyWorks = MyWorks.RemoveAt(i);

                        }
                    }
                    if (MyWorks.Length > 0)
                    {
                        // The first remaining entry's total becomes the scale; if none remain, the
                        // previous value stays.
                        MaxWorks = MyWorks[0].total;
                    }
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取设计师工作失败！" + ex.Message);
            }
            if (res.code == 0)
            {
                FunctionHelp.ShowAlert(res.msg, 2);
            }
            return "";
        }

        /// <summary>
        /// 获取月收入
        /// </summary>
        /// <param name="_month"></param>
        /// <param name="_curmonth">本月</param>
        /// <returns></returns>
        private async Task<string> GetIncome(string _month,int _curmonth)
        {
            //第一天
            string firstday = _month + "-01";
            //最后一天
            DateTime dt = DateTime.Parse(firstday);
            // Moving to the first of the next month and back one day gives the real last day,
            // including 28 or 29 for February.
            dt = dt.AddMonths(1);
            dt = dt.AddDays(-1);
            string lastday = dt.ToString("yyyy-MM-dd");

            HttpValid.Init();
            string URI = "/api/bill/getMonthIncome";
            int timeout = 30;
            string args;
            string[] _params = { "start_time", "end_time" };
            string[] _values = { firstday, lastday};
            args = FunctionHelp.f_get_postbody(_params, _values);
            Result? res = null;
            try
            {
                res = HttpValid.HttpPost(URI, LoginInfo.CurrentUser.post_token, args, timeout);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    string _json = JsonConvert.SerializeObject(res.data);
                    Income income = JsonConvert.DeserializeObject<Income>(_json);
                    // When the three amounts sum to zero or less, neither pie collection is
                    // cleared or changed.
                    if(income.self_price+ income.design_price+income.service_price>0)
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            // _curmonth of 1 selects the current-month pie and any other value
                            // selects the previous-month pie; InitSerial uses the same test.
                            if (_curmonth == 1)
                            {
                                StateSeries.Clear();
                            }
                            else
                            {
                                StateSeries2.Clear();
                            }
                            
                            // Only self_price and service_price become slices; design_price counts
                            // only toward the sum above, so a month with design income alone ends
                            // with an empty pie.
                            double v = income.self_price;
                            if (v>0)
                            {
                                // ###.## rounds to two decimals and drops trailing zeros: 1234.567
                                // becomes 1234.57, and InitSerial parses it back to a number.
                                InitSerial("自营收入", string.Format("{0:###.##}",v), _curmonth);
                            }

                            v = income.service_price;
                            if (v > 0)
                            {
                                InitSerial("服务费", string.Format("{0:###.##}", v), _curmonth);
                            }
                        }));
                    }
                    
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取月收入失败！" + ex.Message);
            }
            if (res.code == 0)
            {
                FunctionHelp.ShowAlert(res.msg, 2);
            }
            return "";
        }
        //自定义标签
        public Func<ChartPoint, string> PointFormatter
        {
            get
            {
                // N0 shows the point's Y value rounded to a whole number with group separators.
                return chartPoint => chartPoint.Y.ToString("N0");
            }
        }

        /// <summary>
        /// 刷新12月收入
        /// </summary>
        /// <returns></returns>
        private async Task<string> GetYearIn()
        {
            // Gives the last day of CurMonth as the end of the window.
            DateTime dt = DateTime.Parse(curMonth + "-01");
            dt = dt.AddMonths(1);
            dt = dt.AddDays(-1);
            string lastday = dt.ToString("yyyy-MM-dd");

            dt = DateTime.Parse(curMonth + "-01");
            dt = dt.AddMonths(-10);
            dt = dt.AddDays(-1);
            // Ten months back from the first, then one day earlier, lands in the month eleven
            // months before; forcing day 01 then gives a window of twelve whole months, for
            // example month 1 through month 12 when CurMonth is month 12.
            string firstday = dt.ToString("yyyy-MM-01");
            HttpValid.Init();
            string URI = "/api/bill/getYearIncome";
            int timeout = 30;
            string args;
            string[] _params = { "start_time", "end_time" };
            string[] _values = { firstday, lastday };
            args = FunctionHelp.f_get_postbody(_params, _values);
            Result? res = null;
            try
            {
                res = HttpValid.HttpPost(URI, LoginInfo.CurrentUser.post_token, args, timeout);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    string _json = JsonConvert.SerializeObject(res.data);
                    Income[] Mytrend = JsonConvert.DeserializeObject<Income[]>(_json);
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        double max = 0;
                        YeildValues1 = new ChartValues<ObservableValue>();
                        YeildValues2 = new ChartValues<ObservableValue>();
                        YeildTitle = new ObservableCollection<string>();
                        // Months are plotted in the order the server returns them, and max tracks
                        // the largest of both series.
                        foreach (var node in Mytrend)
                        {
                            YeildTitle.Add(node.month);
                            YeildValues1.Add(new ObservableValue(node.self_price));
                            YeildValues2.Add(new ObservableValue(node.service_price));
                            if(max < node.self_price)
                            {
                                max = node.self_price;
                            }
                            if(max < node.service_price)
                            {
                                max = node.service_price;
                            }
                        }
                        // Adds 5% headroom and uses a tenth of it as the axis step: a peak of
                        // 20000 gives 21000 and a step of 2100.
                        YieldMax = Convert.ToInt32(max*1.05);
                        YieldStep = YieldMax / 10;
                    }));

                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取最近12月收入失败！" + ex.Message);
            }
            if (res.code == 0)
            {
                FunctionHelp.ShowAlert(res.msg, 2);
            }
            return "";
        }

        /// <summary>
        /// 初始化环饼
        /// </summary>
        /// <param name="_title"></param>
        /// <param name="_value"></param>
        private void InitSerial(string _title,string _value, int _curmonth)
        {
            PieSeries value1Series = new PieSeries
            {
                Title = _title,
                StrokeThickness = 0,
                FontSize=10
            };  
            // Titles other than these two keep the series' default fill.
            switch (_title)
            {
                case "自营收入":
                    value1Series.Fill = new SolidColorBrush(Color.FromArgb(155, 43, 182, 254)); 
                    break;
                case "服务费":
                    value1Series.Fill = System.Windows.Media.Brushes.Red;
                    break;
            }
            // The value arrives as the formatted text from GetIncome and is parsed back into a
            // single pie value.
            value1Series.Values = new ChartValues<double>(new List<double>() { double.Parse(_value) });
            value1Series.LabelPosition = PieLabelPosition.OutsideSlice;
            value1Series.DataLabels =true;
            value1Series.FontSize=16;
            // Participation is the slice's share of the whole pie, so each label reads as the
            // title followed by a percent.
            value1Series.LabelPoint = chartPoint =>
          string.Format("{0}{1:P}", chartPoint.SeriesView.Title, chartPoint.Participation);
            // The selector must match GetIncome's, which clears the same collection before calling
            // here.
            if(_curmonth== 1)
            {
                StateSeries.Add(value1Series);
            }
            else
            {
                StateSeries2.Add(value1Series);
            }
            
        }

        
    }
}
