/*
 * Hidden Windows Forms host that reads an electronic scale over a serial port, grabs camera frames
 * and runs product recognition, reporting through events. SerialPort_DataReceived parses each
 * scale chunk and keeps the stability and zero-return state. It then posts a decision to the UI
 * thread that may call Identify_Click as a lifting (Start) or Stable run. Identify_Click saves a
 * cropped frame, filters the recognizer's top5 rows by confidence, looks up goods, caches them in
 * _AiItems and raises AIReceived. LoadParameters fills the static _PM from the ini file and then
 * calls Init, which opens the port and attaches the handler, so Init depends on what
 * LoadParameters placed in _PM.
 */
using AForge.Controls;
using AForge.Video;
using AForge.Video.DirectShow;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace JalriMex.AI
{
    /// <summary>
    /// [AI识别、电子秤及摄像头]
    /// 功能：1、AI识别 2、电子秤稳定识别
    /// 传入参数：
    /// {"order":"...","method":"SetAbility","version":"2.0","mac":"00:00:00:00:00:00",
    /// "order_id":"...","timestamp":1672718493,
    /// "param":{"ai":{"comm":{}}}}
    /// 参数json {"ai":{"comm":{}}}
    /// 
    /// comm参数：
    /// JsonConvert.DeserializeObject<ParameterModel> 当前参数默认配置见[LoadParameters]方法
    /// 参数实体类[ParameterModel]
    /// {
    /// 	"ai_qz_limit":2, //取置信度前（int） 当identify_qz未启用此参数无效
    /// 	"ai_wz_limit":3, //稳定识别结果展示前3（int） 稳定识别时且identify_qz为1时此参数无效
    /// 	"ai_sim":0.85, //置信度（decimal） 如果大于该置信度则取top5否则不返回
    /// 	"ai_sim_diff":0.05, //置信度差值（decimal） 前5个置信度相差太大的丢弃只保留前面的 置信度X大于      起重识别置信度，则      置信度小于               X-此参数的则丢弃
    /// 	"ai_sim_qz":0.65, //起重识别置信度（decimal）
    /// 	"identify_qz_weight":5 //启用自动识别且有重量时才启动自动识别 起重识别重量（decimal）（kg） 如果重量小于此      参数则启动起重      识别此时返回的      数量为ai_qz_limit
    ///    ,"identify_qz":1 //是否启用起重稳定识别(0否1是)（int） 0稳定识别时展示ai_wz_limit个识别0稳定识别时取ai_qz_limit个识别结果，1取所有
    /// 	"weigh_to_zero":0 //销售时未归零重量是否不能销售（0否1是）（int）
    /// }
    /// </summary>
    public class FrmMain : Form
    {
        #region 参数

        /// <summary>
        /// Static and shared by every instance: each setting is read from this Setting.ini under
        /// the application's base directory, and missing defaults are written back to it, always
        /// under the Global.IniKey name.
        /// </summary>
        private static IniUtil ini = new IniUtil($@"{System.AppDomain.CurrentDomain.BaseDirectory}AI\Config\Setting.ini");
        /// <summary>
        /// Static, so every FrmMain sees the same parameters; LoadParameters overwrites its fields
        /// in place, and the synchronous Identify_Click can change ai_qz_limit at run time.
        /// </summary>
        private static ParameterModel _PM = new ParameterModel();//当前本地参数
        /// <summary>
        /// Set at the start of LoadParameters; Setting loads parameters first while this is still
        /// false.
        /// </summary>
        private static Boolean _loadParameter = false;//是否已加载参数

        /// <summary>
        /// Latest reading after unit conversion and Digit(_PM.zl_digit). It is written on the
        /// serial thread and read by the UI-thread decision code and by both Identify_Click
        /// overloads, which refuse to run when it is zero or below.
        /// </summary>
        public decimal _Weight = 0M;//电子秤重量
        /// <summary>
        /// 是否识别结束
        /// </summary>
        private bool _IdentifyFinish = true;
        /// <summary>
        /// 是否自动识别重量浮动
        /// </summary>
        private decimal _WeightFloatDiff = 0.004M;
        /// <summary>
        /// 销售times次识别重量差未清零则会再次识别0.01
        /// </summary>
        private decimal _WeightDiff = 0.010M;
        /// <summary>
        /// 识别总数量
        /// </summary>
        private long _IdentifyCount = 0L;
        /// <summary>
        /// 摄像头每次拍照大小
        /// </summary>
        private long _ImageLength = 0L;
        /// <summary>
        /// 摄像头拍照保存图片失败次数如果大于1次则重新初始化摄像头
        /// </summary>
        private int _ImageFailCount = 0;
        /// <summary>
        /// 起重识别结果
        /// </summary>
        private AIModel _AIModel;
        /// <summary>
        /// 销售时起重识别结果
        /// </summary>
        private AIModel _AIModelOne;
        /// <summary>
        /// 销售时稳定识别结果
        /// </summary>
        private AIModel _AIModelTwo;
        /// <summary>
        /// 识别结果
        /// </summary>
        private AIResult _AiItems;
        /// <summary>
        /// 稳定识别次数
        /// </summary>
        private int _IdentifyTwoCount = 0;
        /// <summary>
        /// 当前稳定状态
        /// </summary>
        private string _StableStr = string.Empty;
        /// <summary>
        /// 重量
        /// </summary>
        private string _WeightStr = string.Empty;
        /// <summary>
        /// 是否稳定
        /// </summary>
        public bool _WeightStable = false;
        /// <summary>
        /// 销售成功后存储最后一次重量作为最近两次重量比较
        /// </summary>
        private decimal _WeightSalesLast = 0;
        /// <summary>
        /// 电子秤串口
        /// </summary>
        private SerialPort _SerialPort;

        /// <summary>
        /// 上次读取的电子秤重量
        /// </summary>
        private decimal _WeightLast = 0M;
        /// <summary>
        /// 允许外接电子称相同重量
        /// </summary>
        private long _WeightEqualCount = 0;
        /// <summary>
        /// 允许外接电子称相同重量累计次数如果超过4次相同则可自动识别
        /// </summary>
        private int _EnableWeightEqualCount = 0;
        /// <summary>
        /// 稳定时多少次相同重量连续则可以自动识别
        /// </summary>
        private int _ContinuousCount = 2;
        /// <summary>
        /// 两次使用稳定识别时的重量判断是否下次识别作用
        /// </summary>
        private decimal _WeightTwoLast = 0;
        /// <summary>
        /// 无重量时是否鉴权注册过可以完成[初始化]Init
        /// </summary>
        private bool _Register = false;
        /// <summary>
        /// 无重量启动自动识别 所以此属性为真时可识别
        /// </summary>
        private bool _WeightGtZero = true;
        /// <summary>
        /// 重量归零后允许下次起重识别
        /// </summary>
        private bool _WeightZero = true;
        /// <summary>
        /// 重量是否异常
        /// </summary>
        private bool err_weight;
        /// <summary>
        /// 异常时的重量
        /// </summary>
        private decimal err_weight_val;
        /// <summary>
        /// 上次重量
        /// </summary>
        private decimal weight_old;
        /// <summary>
        /// 上次手动识别时间
        /// </summary>
        private DateTime _re_identify_last_time;
        /// <summary>
        /// 商品是否已销售
        /// </summary>
        private bool _flag_sales;
        /// <summary>
        /// 识别开始时间
        /// </summary>
        private DateTime dt1 = DateTime.Now;
        /// <summary>
        /// 识别结束时间
        /// </summary>
        private DateTime dt2 = DateTime.Now;
        /// <summary>
        /// 电子秤提示信息
        /// </summary>
        private string _ol = "";

        /// <summary>
        /// These service objects are created once per form and used by the methods below; what they
        /// do happens outside this class.
        /// </summary>
        private IAIBLL AIBLL = new AIBLL();
        private ISPBLL SPBLL = new SPBLL();
        private ICYAIBLL CYAIBLL = new CYAIBLL();

        /// <summary>
        /// 摄像头
        /// </summary>
        private VideoSourcePlayer _VideoSourcePlayer;

        /// <summary>
        /// Raised at the end of an identification unless a sale was recorded in the meantime, and
        /// once by RunAiService after a successful warm-up; handlers run on whichever thread
        /// finished that work.
        /// </summary>
        public event AIDataReceivedEventHandler AIReceived;

        /// <summary>
        /// The BaseResult carries the goods as an AIResult in Data on success, plus the messages
        /// gathered along the way.
        /// </summary>
        public delegate void AIDataReceivedEventHandler(BaseResult br);//AI有数据返回

        /// <summary>转发电子秤及AI信息
        /// 
        /// </summary>
        /// <param name="stable">稳定状态</param>
        /// <param name="weight">重量</param>
        /// <param name="conver_units">单位</param>
        /// <param name="ol">是否超出允许范围</param>
        public delegate void DataReceivedEventHandler(bool stable, decimal weight, string conver_units, string ol = null);

        /// <summary>
        /// Raised from a thread-pool task for every parsed reading, so subscribers that touch
        /// controls must marshal to their own UI thread.
        /// </summary>
        public event DataReceivedEventHandler SerialPortReceived;
        /// <summary>带回调参数的事件，传参过去并以此参数为回调方法的入参方法
        /// 
        /// </summary>
        public event CallbackEventHandler CallbackReceived;

        /// <summary>
        /// The argument is 1 when the speech window has closed and 2 when the handwriting window
        /// starts closing.
        /// </summary>
        public delegate void CallbackEventHandler(object obj);

        #endregion 参数

        #region 构造

        public FrmMain()
        {
            // Creates the hidden player control that InitCamera attaches the capture device to.
            InitializeComponent();

            // The form is invisible, zero-sized and absent from the taskbar; once its window
            // handle exists, SerialPort_DataReceived uses it to post work to the UI thread with
            // BeginInvoke.
            this.ShowInTaskbar = false;
            this.ShowIcon = false;
            this.Visible = false;
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.WindowState = FormWindowState.Maximized;
            this.Width = 0;
            this.Height = 0;
            this.Opacity = 0;
            // Runs last, after the form is configured.
            KillOther();
        }

        /// <summary>保障只有一个界面在操作 
        /// 
        /// </summary>
        private void KillOther()
        {
            try
            {
                // Only the first process found under that name is killed. Any failure, such as the
                // process having already exited or access being denied, is swallowed.
                Process pr = Process.GetProcessesByName("AIBQC").FirstOrDefault();
                if (pr != null)
                {
                    Log.Info("检测到AIBQC.exe在运行，开始强制退出");
                    pr.Kill();
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion 构造

        #region 方法

        /// <summary>电子秤信息
        /// 
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on a serial-port worker thread each time the received-bytes threshold set in
            // Init is reached. Parsing and the counters run here, and the identify decisions are
            // posted to the UI thread below. Any exception is logged and the reading is dropped.
            try
            {
                // In the first parsing branch a chunk that cannot be parsed leaves this at 0, so
                // it reads as an empty scale.
                decimal weight = 0M;
                // ReadExisting returns whatever has arrived, which may be part of a frame or more
                // than one frame.
                var ret = _SerialPort.ReadExisting();
                // dzc_pp selects the protocol; any value other than the string tested here takes
                // the fixed 16-character frame branch.
                if (_PM.dzc_pp == "CAS")
                {
                    #region CAS

                    //电子秤反回数据处理

                    //返回数据：QYM200卡斯电子计价秤例码: U 0. 002
                    //S----单位重量已稳定
                    //U----单位重量未稳定
                    //ST--去皮重
                    //T--稳定去皮重量
                    //M--超出允许范围
                    try
                    {
                        //拼接
                        if (ret.Length >= 6)
                        {
                            // When neither flag letter is present, parsing starts at index 0. When
                            // both occur, the position of 'U' is used even if an 'S' comes first.
                            var first_pos = 0;
                            if (ret.IndexOf('U') > -1)
                            {
                                first_pos = ret.IndexOf('U');
                            }
                            else if (ret.IndexOf('S') > -1)
                            {
                                first_pos = ret.IndexOf('S');
                            }
                            var weight_data_1 = ret.Substring(first_pos);
                            if (weight_data_1.Length >= 1)
                            {
                                // The flag letter becomes the stability state; only "S" later
                                // counts as stable.
                                _StableStr = weight_data_1.Substring(0, 1);
                            }
                            // The five characters after the flag are parsed as grams and divided
                            // by 1000: "S00250" gives 250 and then 0.25. If fewer than five
                            // characters follow, weight stays 0.
                            var weight_data = ret.Substring(first_pos + 1);
                            if (weight_data.Length >= 5)
                            {
                                weight_data = weight_data.Substring(0, 5);
                                // A failed parse leaves weight at 0.
                                decimal.TryParse(weight_data, out weight);
                                weight = weight / 1000;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Catches a tenfold jump: the reading equals the previous one divided by ten,
                    // or ten times it, compared through Digit(3). With previous 0.2 and current
                    // 2.0, 2.0/10 matches, so the reading is logged, forced to 0 and marked "U".
                    // Two zero readings in a row also satisfy the test.
                    try
                    {
                        //防止出现重量异常高时1 2  3 4 会返回100 200  300 400
                        if ((weight.Digit(3) == (weight_old / 10.0M).Digit(3) || (weight / 10.0M).Digit(3) == weight_old.Digit(3)))
                        {
                            Log.Info($"重量异常，上次重量：{weight_old},当前重量：{weight}，稳定状态：{_StableStr}，原数据{ret}");
                            _StableStr = "U";
                            weight = 0;
                        }

                        // weight_old keeps the possibly zeroed value, so after a rejected jump the
                        // next comparison is against 0.
                        weight_old = weight;
                    }
                    catch (Exception)
                    {
                    }
                    // Computed after the jump check, so a rejected reading is reported as
                    // unstable.
                    _WeightStable = _StableStr == "S";

                    #endregion CAS
                }
                else
                {
                    #region 天沃

                    //电子秤反回数据处理
                    //返回数据：16位\2稳定水平象\2稳定标志\6位数字（容量200kg，不足位写0）\1位小数点位数（固定2 位小数）\1位计量单位（1-千克，2-公

                    if (ret.StartsWith("\x1" + "\x2") && ret.Length >= 16)
                    {
                        // A complete chunk that starts with the header is used as it is, and any
                        // buffered fragment is discarded.
                        if (!string.IsNullOrEmpty(_WeightStr))
                        {
                            _WeightStr = string.Empty;
                        }
                    }
                    else
                    {
                        // Otherwise the chunk is a fragment: it is joined to the buffered one, and
                        // the new chunk itself becomes the buffer for the next call.
                        if (!string.IsNullOrEmpty(_WeightStr))
                        {
                            var str = _WeightStr + ret;
                            _WeightStr = ret;
                            if (str.Contains("\x1" + "\x2"))
                            {
                                // The joined text is cut from the first \x1 and its first 16
                                // characters become the frame; shorter text, or text without the
                                // header, empties ret.
                                str = str.Substring(str.IndexOf("\x1"));
                                if (str.Length >= 16)
                                {
                                    ret = str.Substring(0, 16);
                                }
                                else
                                {
                                    Log.Info("电子秤两次数据长度错误：" + str);
                                    ret = "";
                                }
                            }
                            else
                            {
                                Log.Info("电子秤两次数据错误：" + ret);
                                ret = "";
                            }
                        }
                        else
                        {
                            // A first fragment is not parsed; it waits in _WeightStr to be joined
                            // with the next chunk.
                            _WeightStr = ret;
                            return;
                        }
                    }

                    if (ret.Length < 16)
                    {
                        Log.Info("电子秤返回数据长度不足16位");
                        ret = "";
                    }
                    // Frame layout used here: index 2 holds the flag and indexes 3 to 9 the
                    // seven-character weight. For example, flag "S" followed by "0001.25" gives a
                    // stable 1.25.
                    _StableStr = ret.Substring(2, 1);
                    //稳定标志 F 不稳定 S稳定
                    _WeightStable = _StableStr == "S";

                    decimal.TryParse(ret.Substring(3, 7), out weight);
                    // Flag "F" sets the weight to 0; the same flag later sets the overweight
                    // notice.
                    if (_StableStr == "F")//超重
                    {
                        weight = 0;
                    }

                    #endregion 天沃
                }
                //to weight
                if (_PM.conver_units == 1 && _PM.unit != 2)//公斤转斤换500g
                {
                    // Doubles the value when conver_units is 1 and unit is anything but 2: 1.25
                    // becomes 2.5. Unit 2 keeps the value unchanged.
                    weight *= 2;
                }
                // Digit with zl_digit fixes the precision of the published value; the notice
                // checks below use the unrounded weight.
                _Weight = weight.Digit(_PM.zl_digit);
                // The notices and SerialPortReceived run on a pool task, off the serial thread.
                // The task reads the shared _StableStr and _ol, which later readings may already
                // have changed.
                Task.Run(() =>
                {
                    if (_StableStr == "F")
                    {
                        Log.Info($"超重提示！当前重量为：{weight}");
                        // _ol persists across readings; only a stable zero, below, clears it.
                        _ol = "超重";
                    }
                    //从0跳变到 -0.001 写入日志.记录是什么原因引起的
                    if (weight < 0 && err_weight_val != weight && Math.Abs(weight) > _PM.return_zero)
                    {
                        // A negative reading larger in size than return_zero is recorded once per
                        // distinct value. With return_zero 0.008, -0.010 sets the flag and -0.005
                        // does not.
                        err_weight = true;
                        err_weight_val = weight;
                        Log.Info($"重量异常！当前重量为：{weight}");
                    }
                    //如果是上次重量异常 并且 恢复上来了要 写入日志进行标识

                    if (err_weight && weight > 0)
                    {
                        // The first positive reading after a flagged negative one clears the flag
                        // and, when weigh_to_zero is 1, sets the not-zeroed notice.
                        err_weight = false;
                        Log.Info($"上次重量异常未归零！当前重量为：{weight}");
                        try
                        {
                            if (_PM.weigh_to_zero == 1)
                            {
                                _ol = "未归零";
                            }
                        }
                        catch (Exception) { }
                    }

                    if (weight == 0 && _WeightStable)
                    {
                        // A stable zero resets both the notice and the error flag.
                        _ol = "";
                        err_weight = false;
                    }
                    // Unit label: when conver_units is 1, unit 1 gives "500g", unit 2 gives "公斤"
                    // and any other unit gives "斤"; any other conver_units gives "千克".
                    SerialPortReceived?.Invoke(_WeightStable, _Weight, _PM.conver_units == 1 ? _PM.unit == 1 ? "500g" : _PM.unit == 2 ? "公斤" : "斤" : "千克", _ol);
                });
                // Near-equal counting for readings that stay unstable. An unstable reading within
                // _WeightFloatDiff (0.004) of the previous one, while _IdentifyFinish is true,
                // adds to _EnableWeightEqualCount. From the sixth such reading on,
                // _WeightEqualCount may rise here, capped at 2.
                if (Math.Abs(_Weight - _WeightLast) <= _WeightFloatDiff && !_WeightStable && _IdentifyFinish)
                {
                    _EnableWeightEqualCount = _EnableWeightEqualCount + 1;
                    if (_EnableWeightEqualCount >= 6 && _WeightEqualCount < 2)//允许两次相同并可自动识别
                    {
                        _WeightEqualCount = _WeightEqualCount + 1;
                    }
                }

                if (_WeightStable)
                {
                    // A stable reading restarts the run of six.
                    _EnableWeightEqualCount = 0;
                }

                // Once _WeightEqualCount is at least 2, it keeps growing with further near-equal
                // readings. Any count below _ContinuousCount is set back to 0, whether or not this
                // reading matched.
                if (_WeightEqualCount >= 2 && Math.Abs(_Weight - _WeightLast) <= _WeightFloatDiff && !_WeightStable && _IdentifyFinish)
                {
                    _WeightEqualCount = _WeightEqualCount + 1;
                }
                else if (_WeightEqualCount < _ContinuousCount)
                {
                    _WeightEqualCount = 0;
                }
                // Stored after the comparisons, so the next reading compares against this one.
                _WeightLast = _Weight;
                // Arms the zero-return reset below, which fires once each time the weight rises
                // above return_zero and falls back.
                if (_Weight > _PM.return_zero)
                {
                    _WeightGtZero = true;
                }
                // BeginInvoke needs the window handle. Until the handle exists, readings are still
                // published but no automatic identification runs.
                if (!IsHandleCreated)
                {
                    return;
                }
                // Posted to the UI thread, so the decision and Identify_Click run there in the
                // order the readings arrived, without blocking the serial thread.
                this.BeginInvoke(new EventHandler(delegate
                {
                    //regain weight
                    if (_Weight <= _PM.return_zero && _WeightGtZero)
                    {
                        // Back at zero: clears the sale flag, the last identified and last sold
                        // weights and the counters, and re-arms lifting identification through
                        // WeightToZero. The checks below are skipped for this reading.
                        _flag_sales = false;//重新获取重量允许识别
                        _WeightTwoLast = 0;
                        _WeightGtZero = false;
                        _WeightSalesLast = 0;
                        _WeightEqualCount = 0;
                        WeightToZero();
                        _IdentifyTwoCount = 0;
                        return;
                    }

                    //非稳定时且大于设置的识别重量则先起重识别
                    if (!_WeightStable && _Weight > _PM.identify_qz_weight && _PM.identify_qz == 1 && _WeightZero && _PM.auto_identify == 1)
                    {
                        // Lifting identification needs an unstable reading above
                        // identify_qz_weight, with identify_qz and auto_identify both 1. It fires
                        // once per zero return because _WeightZero is cleared here. With threshold
                        // 0.009, a settling reading of 0.150 triggers it. An ai_enable of "0" in
                        // the ini pauses it without using up the trigger.
                        if (ini.GetValue(Global.IniKey, "ai_enable") == "0")
                        {
                            Log.Info("外部暂停识别，参数为AI_ENABLE=0");
                            return;
                        }
                        // With _WeightTwoLast at 0, the following stable check passes for any
                        // weight more than _WeightDiff from zero and from the last sold weight.
                        _WeightTwoLast = 0;
                        _WeightZero = false;

                        Log.Info($"自动识别：稳定:{_WeightStable},重量:{_Weight}");
                        Identify_Click(Enums.IdentifyType.Start);
                        _IdentifyTwoCount = 0;
                        return;
                    }

                    //非起重稳定标准
                    if (_PM.auto_identify == 1 && _Weight > _PM.identify_qz_weight)
                    {
                        // Stable identification needs a stable reading or the near-equal count.
                        // The weight must also be more than _WeightDiff (0.010) away from both the
                        // weight of the last stable identification and the last sold weight. With
                        // _WeightTwoLast at 0.500, a stable 0.505 is skipped and 0.520 identifies
                        // again.
                        if (_WeightStable || _WeightEqualCount >= _ContinuousCount)
                        {
                            if (Math.Abs(_WeightTwoLast - _Weight) > _WeightDiff && Math.Abs(_WeightSalesLast - _Weight) > _WeightDiff)
                            {
                                // This pause returns without logging and leaves _WeightTwoLast
                                // unchanged, so the same check repeats on every reading.
                                if (ini.GetValue(Global.IniKey, "ai_enable") == "0")
                                {
                                    return;
                                }

                                Log.Info($"自动识别：稳定:{_WeightStable},重量:{_Weight},上次重量:{_WeightTwoLast}");
                                Identify_Click(Enums.IdentifyType.Stable);
                                // These updates run as soon as Identify_Click returns to this
                                // code, at its first await or at an early exit, which is before
                                // its recognition finishes.
                                _WeightTwoLast = _Weight;
                                _IdentifyTwoCount = _IdentifyTwoCount + 1;
                            }
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                Log.Info("DataReceived=>Exception=>" + ex.Message);
            }
        }

        private void WeightToZero()
        {
            // Re-arms lifting identification only when _IdentifyFinish is true; otherwise
            // _WeightZero stays false until Tare or a later zero return re-arms it.
            try
            {
                //商品识别之后重量归零禁止下次识别
                if (!_IdentifyFinish)
                {
                    return;
                }
                _WeightZero = true;//下次识别
            }
            catch (Exception ex)
            {
                Log.Info("WeightToZero=>Exception=>" + ex.Message);
            }
        }

        private void InitCamera()
        {
            try
            {
                // The device list is enumerated again when it is missing or empty, so a camera
                // connected later is found on a later call.
                if (Global._FilterInfoCollection == null)
                {
                    Global._FilterInfoCollection = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                }
                else if (Global._FilterInfoCollection.Count <= 0)
                {
                    Global._FilterInfoCollection = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                }
                if (Global._FilterInfoCollection.Count > 0)//获取指定摄像头时无法判断是否有摄像头
                {
                    // The capture device is created once and then reused through Global. A
                    // configured camera name must match exactly; otherwise the first device is
                    // used.
                    if (Global._VideoCaptureDevice == null)
                    {
                        FilterInfo filter = Global._FilterInfoCollection[0];
                        if (!string.IsNullOrEmpty(_PM.camera))
                        {
                            for (int i = 0; i < Global._FilterInfoCollection.Count; i++)
                            {
                                var filter1 = Global._FilterInfoCollection[i];
                                if (filter1.Name == _PM.camera)
                                {
                                    filter = filter1;
                                    break;
                                }
                            }
                        }
                        Global._VideoCaptureDevice = new VideoCaptureDevice(filter.MonikerString);
                    }

                    if (Global._VideoCaptureDevice == null)
                    {
                        Log.Info("未连接到摄像头设备");
                        return;
                    }
                    // Stopping before starting means each call restarts capture on the shared
                    // device.
                    _VideoSourcePlayer.VideoSource = Global._VideoCaptureDevice;
                    _VideoSourcePlayer.Stop();
                    _VideoSourcePlayer.Start();
                }
                else
                {
                    Log.Info("未连接到摄像头设备");
                }
            }
            catch (Exception ex)
            {
                Log.Info("Main=>InitCamera=>Exception=>" + ex.Message);
            }
        }

        /// <summary>商品识别，异步无返回----1
        /// 
        /// </summary>
        public async void Identify_Click(Enums.IdentifyType identify)
        {
            // On the early-exit paths br gathers messages but is neither raised nor returned; only
            // the end of the method hands it to AIReceived.
            BaseResult br = new BaseResult { Success = false };
            // With AI disabled, releases the port and the device list and capture device held in
            // Global, then stops.
            if (_PM.enable_identify == 0)
            {
                if (_SerialPort != null)
                {
                    _SerialPort.Dispose();
                    _SerialPort = null;
                }
                if (Global._FilterInfoCollection != null)
                {
                    Global._FilterInfoCollection.Clear();
                    Global._FilterInfoCollection = null;
                }
                if (Global._VideoCaptureDevice != null)
                {
                    Global._VideoCaptureDevice.Stop();
                    Global._VideoCaptureDevice = null;
                }
                br.Success = false;
                br.Message.Add("未启用AI识别");
                Log.Info(br.Message.FirstOrDefault());
                return;
            }

            #region 判断环境

            var enable_identify = 0;
            // The local environment files are checked only when the ini sets enable_identify to 1.
            // A missing environment adds a message unless cloud mode is on, and the method
            // continues either way.
            int.TryParse(ini.GetValue(Global.IniKey, "enable_identify"), out enable_identify);
            if (enable_identify == 1)//启用手动判断配置始终激活认为环境已经准备好了
            {
                if (!File.Exists(@"D:\AiLENZ\app\aicy.ini") || !File.Exists(@"C:\ProgramData\MySQL\MySQL Server 8.0\my.ini") || (!File.Exists(@"C:\Program Files\Python\python.exe") && !File.Exists(@"C:\Users\Administrator\AppData\Local\Programs\Python\Python37\python.exe")))
                {
                    //非纯云端模式
                    if (!CYAIUtil._IsCYAI)
                    {
                        br.Success = false;
                        br.Message.Add("未检测到当前设备AI环境");
                        Log.Info(br.Message.FirstOrDefault());
                    }
                }
            }

            #endregion 判断环境

            // No weight, or _IdentifyFinish false, shows a modal notice and stops; the dialog
            // blocks this thread until it is dismissed.
            if (_Weight <= 0 || !_IdentifyFinish)
            {
                var message = _Weight <= 0 ? "无重量不识别" : !_IdentifyFinish ? "上次识别未结束" : "";
                using (Messages ms = new Messages(message, true, true))
                {
                    ms.ShowDialog();
                }
                br.Success = false;
                br.Message.Add(message);
                Log.Info(br.Message.FirstOrDefault());
                return;
            }

            // Lifting and manual runs start from an empty cache; Stable keeps _AiItems so it can
            // be merged with the new result below.
            if (identify != Enums.IdentifyType.Stable)
            {
                _AiItems?.items.Clear();
            }

            // dt1 marks the start of the elapsed time reported at the end.
            dt1 = DateTime.Now;
            var sType = ReflectUtil.GetEnumDescription(typeof(Enums.IdentifyType), identify);
            Log.Info("开始" + sType);

            //摄像头
            string _fileName = $@"{Global.AIImageDirectory}{DateTime.Now:yyyyMMddHHmmssfff}.jpg";
            if (!Directory.Exists(Global.AIImageDirectory))
            {
                Directory.CreateDirectory(Global.AIImageDirectory);
            }

            //camera
            try
            {
                // Opens the camera on first use.
                if (Global._VideoCaptureDevice == null)
                {
                    InitCamera();
                }

                #region photograph

                Bitmap currentBitmap = null;
                Bitmap bitmap = null;
                if (_VideoSourcePlayer.IsRunning)
                {
                    // Polls for a frame up to 20 times, 100 ms apart, about 2 s in all, on a pool
                    // thread. The first frame found is cloned into bitmap, which is what gets
                    // cropped and saved.
                    await Task.Run(() =>
                    {
                        for (int i = 1; i <= 20; i++)//等待2s
                        {
                            try
                            {
                                currentBitmap = _VideoSourcePlayer.GetCurrentVideoFrame();
                            }
                            catch (Exception ex)
                            {
                                Log.Info("GetCurrentVideoFrame=>Exception=>" + ex.Message);
                                // An exception while grabbing a frame ends polling with no image.
                                break;
                            }
                            if (currentBitmap != null)
                            {
                                try
                                {
                                    bitmap = (Bitmap)currentBitmap.Clone();
                                }
                                catch (Exception ex)
                                {
                                    Log.Info("Bitmap.Save=>Exception=>" + ex.Message);
                                }
                                Log.Info("拍照成功");
                                return;
                            }
                            // After the twentieth empty attempt the wait ends with no image.
                            if (i == 20)
                            {
                                if (currentBitmap == null)
                                {
                                    Log.Info("初始化摄像头失败");
                                    return;
                                }
                            }
                            Thread.Sleep(100);
                            Log.Info($"正在等待摄像头初始化{i}");
                        }
                    });
                }
                else
                {
                    Log.Info("摄像头未连接");
                }

                #endregion photograph

                #region 截图

                //设置截图区域，裁剪出设定的区域
                if (_PM.rectangle.Width > 0)
                {
                    // Cropping copies the configured region into a new bitmap of that size. With
                    // location (100, 50) and size 640 by 480, the pixels from x 100 to 739 and y
                    // 50 to 529 are kept. A zero width or height keeps the whole frame.
                    if (_PM.rectangle.Height > 0 && bitmap != null)
                    {
                        Bitmap bitmap_1 = new Bitmap(_PM.rectangle.Width, _PM.rectangle.Height);
                        using (Graphics g = Graphics.FromImage(bitmap_1))
                        {
                            g.DrawImage(bitmap, new Rectangle(Point.Empty, bitmap_1.Size), new Rectangle(_PM.rectangle.Location, bitmap_1.Size), GraphicsUnit.Pixel);
                        }
                        bitmap = bitmap_1;
                    }
                }

                #endregion 截图

                if (bitmap != null)
                {
                    // Saved as JPEG under a millisecond timestamp name; the recognizer is given
                    // this file, not the bitmap.
                    bitmap.Save(_fileName, ImageFormat.Jpeg);
                    bitmap.Dispose();

                    FileInfo file = new FileInfo(_fileName);
                    // A saved file the same size as the previous one is taken as a repeated frame.
                    // The counter is reset both inside this branch and in the else, so it is
                    // always 1 here and every repeat takes the branch. A non-empty file restarts
                    // the camera; an empty one reports no camera. Recognition still runs on the
                    // file in both cases.
                    if (_ImageLength == file.Length)
                    {
                        _ImageFailCount += 1;
                        if (_ImageFailCount == 1)
                        {
                            _ImageFailCount = 0;
                            Log.Info($"上次图片大小{_ImageLength}与本次图片相同{file.Length}");

                            if (file.Length > 0)
                            {
                                InitCamera();
                            }
                            else
                            {
                                _IdentifyFinish = true;
                                br.Success = false;
                                br.Message.Add("未连接摄像头");
                                Log.Info(br.Message.FirstOrDefault());
                            }
                        }
                    }
                    else
                    {
                        _ImageFailCount = 0;
                    }
                    // Remembered for the next comparison.
                    _ImageLength = file.Length;
                }
            }
            catch (Exception ex)
            {
                Log.Info("Camera=>Exception=>" + ex.Message);
            }

            //img fail
            if (!File.Exists(_fileName))
            {
                // No image: the camera is initialised again and KillOther runs again, and no
                // recognition is attempted below.
                InitCamera();
                br.Success = false;
                br.Message.Add("未找到识别图片");
                Log.Info(br.Message.FirstOrDefault());
                KillOther();
            }

            if (File.Exists(_fileName))
            {
                // Recognition runs on a pool thread. br is reassigned inside the task and read
                // again after the await, so from there on it refers to the recognizer's result.
                await Task.Run(() =>
                {
                    try
                    {
                        // _IdentifyCount numbers each call for the recognizer and the log; it is
                        // incremented off the UI thread.
                        _IdentifyCount += 1;
                        Log.Info($"开始调用识别（{_IdentifyCount}）");

                        br = AIBLL.Recognize(_fileName, null, _IdentifyCount);
                        if (br.Success)
                        {
                            // Data is expected to be an AIModel whose top5 rows hold a confidence
                            // string at index 0 and the logged text at index 1, with ctg indexed
                            // alongside them. Any other Data leaves br as the recognizer returned
                            // it.
                            AIModel ai = br.Data as AIModel;
                            if (ai != null)
                            {
                                //置信度
                                if (ai.ctg != null)
                                {
                                    // _AIModel is rebuilt from empty lists on every call and
                                    // carries the recognizer's feature.
                                    _AIModel = new AIModel { ctg = new List<string>(), feature = ai.feature, top5 = new List<List<string>>() };
                                    var sim_limit = _PM.ai_sim;
                                    var sim_diff = _PM.ai_sim_diff;
                                    // A lifting run with identify_qz set to 1 uses the separate
                                    // ai_sim_qz threshold.
                                    if (_PM.identify_qz == 1 && identify == Enums.IdentifyType.Start)
                                    {
                                        //起重识别取相识度一样出来的top5条
                                        sim_limit = _PM.ai_sim_qz;
                                    }

                                    for (var i = 0; i < ai.top5.Count; i++)
                                    {
                                        // The first row is the gate: below the threshold nothing
                                        // is kept and the loop stops, so ctg ends empty.
                                        if (i == 0)
                                        {
                                            if (Convert.ToDecimal(ai.top5[0][0]) >= sim_limit)
                                            {
                                                if (ai.ctg.Count > i)
                                                {
                                                    _AIModel.ctg.Add(ai.ctg[i]);
                                                }
                                                _AIModel.top5.Add(ai.top5[i]);
                                            }
                                            else
                                            {
                                                Log.Info($"置信度{ai.top5[0][0]}未达到设置值{sim_limit}");
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            //与第一个的置信度差值在设置范围内才保留
                                            if (Convert.ToDecimal(ai.top5[0][0]) - Convert.ToDecimal(ai.top5[i][0]) <= sim_diff || sim_diff == 0)
                                            {
                                                // Later rows are kept while they are within sim_diff
                                                // of the first row, or always when sim_diff is 0,
                                                // and the loop does not stop at a dropped row. With
                                                // 0.92, 0.90 and 0.85 and a sim_diff of 0.03, the
                                                // first two are kept and 0.85 is dropped.
                                                if (ai.ctg.Count > i)
                                                {
                                                    _AIModel.ctg.Add(ai.ctg[i]);
                                                }
                                                _AIModel.top5.Add(ai.top5[i]);
                                            }
                                            else
                                            {
                                                var s = $"{Convert.ToDecimal(ai.top5[0][0]).Digit(3)}-{Convert.ToDecimal(ai.top5[i][0]).Digit(3)}>{sim_diff}";
                                                Log.Info(ai.top5[i][1] + "置信度大于差值 " + s);
                                            }
                                        }
                                    }

                                    // Nothing passed: Stable returns the cached goods with the new
                                    // feature, and the other types return an empty result carrying
                                    // only the feature, which AddOrUpdate requires.
                                    if (_AIModel.ctg.Count == 0)//没有置信度达到的结果不需要进行名称查询
                                    {
                                        if (identify == Enums.IdentifyType.Stable)
                                        {
                                            if (_AiItems != null)
                                            {
                                                _AiItems.feature = ai.feature;
                                            }
                                            br.Data = _AiItems ?? new AIResult { feature = ai.feature };
                                        }
                                        else
                                        {
                                            //起重识别
                                            br.Data = new AIResult { feature = ai.feature };
                                        }
                                    }
                                    else
                                    {
                                        // The limits below give aim_top.ctg new lists, so
                                        // _AIModel's own lists are never trimmed.
                                        AIModel aim_top = EntityUtil.Mapper<AIModel, AIModel>(_AIModel);
                                        // Stable trims to ai_wz_limit, but only when ai_qz_limit
                                        // is above 0; for example, four kept names with
                                        // ai_wz_limit 3 become three.
                                        if (identify == Enums.IdentifyType.Stable && _PM.ai_qz_limit > 0)
                                        {
                                            //用作稳定识别按照切秤后的数量取置信度较高的
                                            aim_top.ctg = aim_top.ctg.Skip(0).Take(_PM.ai_wz_limit).ToList();
                                        }
                                        // Lifting clears the sale flag, trims to ai_qz_limit (so
                                        // three kept names become two at the default of 2) and
                                        // stores the trimmed model in _AIModelOne.
                                        if (identify == Enums.IdentifyType.Start)
                                        {
                                            //具有销售结果集
                                            _flag_sales = false;

                                            if (_PM.ai_qz_limit > 0)
                                            {
                                                aim_top.ctg = aim_top.ctg.Skip(0).Take(_PM.ai_qz_limit).ToList();
                                            }
                                            _AIModelOne = aim_top;
                                        }
                                        else
                                        {
                                            //_PM.identify_qz == 0 时： （第一次 OR 销售未成功（重量发生变化时则为第一次）) and 启用稳定识别 稳定 赋值起重结果 ELSE 稳定赋值
                                            //_PM.identify_qz == 1 时: 起重赋值 稳定还是是起重
                                            if ((_IdentifyTwoCount == 1 || _IdentifyTwoCount == 0) && _PM.identify_qz == 0)
                                            {
                                                // Here _AIModelOne and _AIModelTwo receive the
                                                // untrimmed _AIModel, unlike in the lifting branch.
                                                _AIModelOne = _AIModel;
                                            }
                                            else
                                            {
                                                if ((identify == Enums.IdentifyType.Stable && _PM.identify_qz == 1) || (_IdentifyTwoCount > 0 && _PM.identify_qz == 0))
                                                {
                                                    _AIModelTwo = _AIModel;
                                                }
                                            }
                                        }
                                        //查询不展示不学习商品

                                        AIResult ai_goods = SPBLL.GetListByName(aim_top);
                                        // A lifting or manual run with no matching goods empties
                                        // the cache; a Stable run merges its goods with the cache
                                        // instead.
                                        if (identify != Enums.IdentifyType.Stable && ai_goods.items.Count == 0)
                                        {
                                            _AiItems?.items?.Clear();
                                        }
                                        else
                                        {
                                            if (identify == Enums.IdentifyType.Stable)
                                            {
                                                //缓存需要用到
                                                if (_AiItems?.items != null)
                                                {
                                                    if (_AiItems?.items.Count > 0)//稳定有值则不置空留着缓存给销售时用 
                                                    {
                                                        // With identify_qz 0 and a stable count of 1, the
                                                        // cache is emptied first, so the Union then yields
                                                        // only the new goods. Otherwise the cached goods
                                                        // come first, and new ones are added unless
                                                        // ModelComparerQuery treats them as equal.
                                                        if (_IdentifyTwoCount == 1 && _PM.identify_qz == 0)
                                                        {
                                                            //非起重识别时两次说明不是销售识别了而是稳定识别需要置空上次的起重识别值
                                                            _AiItems?.items?.Clear();
                                                        }
                                                        //主要是起重和稳定相同时更新
                                                        ai_goods.items = _AiItems.items.Union(ai_goods.items, new ModelComparerQuery()).ToList();
                                                    }
                                                }
                                            }
                                        }

                                        // The feature travels with the goods; AddOrUpdate refuses
                                        // a model without it.
                                        ai_goods.feature = ai.feature;
                                        br.Data = ai_goods;
                                    }
                                }
                                else
                                {
                                    // Without ctg the raw model is kept and br.Data stays an
                                    // AIModel, so the code below reports no product.
                                    _AIModel = ai;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Info("Identify=>Exception=>" + ex.Message);
                    }
                });
            }

            // Success is decided by the recognizer. A failure adds no message here and still
            // reaches AIReceived unless a sale was recorded.
            if (br.Success)
            {
                AIResult ai = br.Data as AIResult;
                if (ai != null)
                {
                    if (ai.items.Count > 0)
                    {
                        // Only a non-empty result replaces the cache; an empty one leaves _AiItems
                        // as it was.
                        _AiItems = ai;
                        br.Message.Add("识别成功");
                        StringBuilder sbStr = new StringBuilder();
                        foreach (var t in ai.items)
                        {
                            // A name containing ♪ becomes the text after the first ♪, so "a♪b"
                            // becomes "b". The item itself is changed, so subscribers see the
                            // shortened name.
                            if (t.name.Contains("♪"))
                            {
                                var name = t.name.Split('♪');
                                if (name.Length > 1)
                                {
                                    t.name = name[1];
                                }
                            }
                            // Each entry is prefixed with 、 and the leading one is removed below,
                            // giving a 、-separated list for the log.
                            sbStr.Append($"、{t.name}{t.sim.Digit(6)}");
                        }
                        if (sbStr.Length > 0)
                        {
                            sbStr.Remove(0, 1);
                        }
                        Log.Info($"{br.Message.FirstOrDefault()} {sbStr}\r\n");
                    }
                    else
                    {
                        br.Message.Add("识别成功");
                    }
                }
                else
                {
                    br.Message.Add("未识别到商品");
                    Log.Info(br.Message.FirstOrDefault() + "\r\n");
                }
            }

            // Set on every path that reaches this point.
            _IdentifyFinish = true;
            // _flag_sales is set by AddOrUpdate, so a product sold while recognition ran
            // suppresses this result; the flag is consumed here.
            if (_flag_sales)
            {
                _flag_sales = false;
                Log.Info("商品已销售不展示识别结果\r\n");
            }
            else
            {
                dt2 = DateTime.Now;
                // Reported in seconds here; the synchronous overload reports milliseconds.
                var time = (dt2 - dt1).TotalSeconds;
                br.Message.Add($"识别总耗时：{time}秒");
                // Handlers receive the goods in Data, or whatever the recognizer returned when it
                // failed.
                AIReceived?.Invoke(br);
            }
        }

        /// <summary>商品识别，同步
        /// 
        /// </summary>
        /// <param name="identify">起重or稳定识别</param>
        /// <param name="quantity">识别数量（0为不输入）</param>
        /// <returns></returns>
        public BaseResult Identify_Click(Enums.IdentifyType identify, int quantity)
        {
            // Same flow as the asynchronous overload, but each background step is waited on with
            // Wait, so the caller's thread blocks until recognition ends and br is then returned.
            BaseResult br = new BaseResult { Success = false };
            if (_PM.enable_identify == 0)
            {
                if (_SerialPort != null)
                {
                    _SerialPort.Dispose();
                    _SerialPort = null;
                }
                if (Global._FilterInfoCollection != null)
                {
                    Global._FilterInfoCollection.Clear();
                    Global._FilterInfoCollection = null;
                }
                if (Global._VideoCaptureDevice != null)
                {
                    Global._VideoCaptureDevice.Stop();
                    Global._VideoCaptureDevice = null;
                }
                br.Success = false;
                br.Message.Add("未启用AI识别");
                Log.Info(br.Message.FirstOrDefault());
                return br;
            }

            #region 判断环境

            var enable_identify = 0;
            int.TryParse(ini.GetValue(Global.IniKey, "enable_identify"), out enable_identify);
            if (enable_identify == 1)//启用手动判断配置始终激活认为环境已经准备好了
            {
                if (!File.Exists(@"D:\AiLENZ\app\aicy.ini") || !File.Exists(@"C:\ProgramData\MySQL\MySQL Server 8.0\my.ini") || (!File.Exists(@"C:\Program Files\Python\python.exe") && !File.Exists(@"C:\Users\Administrator\AppData\Local\Programs\Python\Python37\python.exe")))
                {
                    //非纯云端模式
                    if (!CYAIUtil._IsCYAI)
                    {
                        br.Success = false;
                        br.Message.Add("未检测到当前设备AI环境");
                        Log.Info(br.Message.FirstOrDefault());
                    }
                }
            }

            #endregion 判断环境

            // With a quantity above 0, the no-weight and _IdentifyFinish checks are bypassed and
            // identification goes ahead.
            if (_Weight <= 0 || !_IdentifyFinish)
            {
                if (quantity == 0)
                {
                    var message = _Weight <= 0 ? "无重量不识别" : !_IdentifyFinish ? "上次识别未结束" : "";
                    using (Messages ms = new Messages(message, true, true))
                    {
                        ms.ShowDialog();
                    }
                    br.Success = false;
                    br.Message.Add(message);
                    Log.Info(br.Message.FirstOrDefault());
                    return br;
                }
            }
            if (identify != Enums.IdentifyType.Stable)
            {
                _AiItems?.items.Clear();
            }
            dt1 = DateTime.Now;
            var sType = ReflectUtil.GetEnumDescription(typeof(Enums.IdentifyType), identify);
            Log.Info("开始" + sType);

            //摄像头
            string _fileName = $@"{Global.AIImageDirectory}{DateTime.Now:yyyyMMddHHmmssfff}.jpg";
            if (!Directory.Exists(Global.AIImageDirectory))
            {
                Directory.CreateDirectory(Global.AIImageDirectory);
            }

            //camera
            try
            {
                if (Global._VideoCaptureDevice == null)
                {
                    InitCamera();
                }

                #region photograph

                Bitmap currentBitmap = null;
                Bitmap bitmap = null;
                if (_VideoSourcePlayer.IsRunning)
                {
                    // Waited on synchronously; when called on the UI thread, this holds message
                    // processing for up to the 2 s polling time.
                    Task.Run(() =>
                    {
                        for (int i = 1; i <= 20; i++)//等待2s
                        {
                            try
                            {
                                currentBitmap = _VideoSourcePlayer.GetCurrentVideoFrame();
                            }
                            catch (Exception ex)
                            {
                                Log.Info("GetCurrentVideoFrame=>Exception=>" + ex.Message);
                                break;
                            }
                            if (currentBitmap != null)
                            {
                                try
                                {
                                    bitmap = (Bitmap)currentBitmap.Clone();
                                }
                                catch (Exception ex)
                                {
                                    Log.Info("Bitmap.Save=>Exception=>" + ex.Message);
                                }
                                Log.Info("拍照成功");
                                return;
                            }
                            if (i == 20)
                            {
                                if (currentBitmap == null)
                                {
                                    Log.Info("初始化摄像头失败");
                                    return;
                                }
                            }
                            Thread.Sleep(100);
                            Log.Info($"正在等待摄像头初始化{i}");
                        }
                    }).Wait();
                }
                else
                {
                    Log.Info("摄像头未连接");
                }

                #endregion photograph

                #region 截图

                //设置截图区域，裁剪出设定的区域
                if (_PM.rectangle.Width > 0)
                {
                    if (_PM.rectangle.Height > 0 && bitmap != null)
                    {
                        Bitmap bitmap_1 = new Bitmap(_PM.rectangle.Width, _PM.rectangle.Height);
                        using (Graphics g = Graphics.FromImage(bitmap_1))
                        {
                            g.DrawImage(bitmap, new Rectangle(Point.Empty, bitmap_1.Size), new Rectangle(_PM.rectangle.Location, bitmap_1.Size), GraphicsUnit.Pixel);
                        }
                        bitmap = bitmap_1;
                    }
                }

                #endregion 截图

                if (bitmap != null)
                {
                    bitmap.Save(_fileName, ImageFormat.Jpeg);
                    bitmap.Dispose();

                    FileInfo file = new FileInfo(_fileName);
                    if (_ImageLength == file.Length)
                    {
                        _ImageFailCount += 1;
                        if (_ImageFailCount == 1)
                        {
                            _ImageFailCount = 0;
                            Log.Info($"上次图片大小{_ImageLength}与本次图片相同{file.Length}");

                            if (file.Length > 0)
                            {
                                InitCamera();
                            }
                            else
                            {
                                _IdentifyFinish = true;
                                br.Success = false;
                                br.Message.Add("未连接摄像头");
                                Log.Info(br.Message.FirstOrDefault());
                            }
                        }
                    }
                    else
                    {
                        _ImageFailCount = 0;
                    }
                    _ImageLength = file.Length;
                }
            }
            catch (Exception ex)
            {
                Log.Info("Camera=>Exception=>" + ex.Message);
            }

            //img fail
            if (!File.Exists(_fileName))
            {
                // Unlike the asynchronous overload, the recognition below runs even when no image
                // was saved, and br is then replaced by whatever the recognizer returns.
                InitCamera();
                br.Success = false;
                br.Message.Add("未找到识别图片");
                Log.Info(br.Message.FirstOrDefault());
            }

            // Waited on with Wait; br is reassigned inside the task.
            Task.Run(() =>
            {
                try
                {
                    _IdentifyCount += 1;
                    Log.Info($"开始调用识别（{_IdentifyCount}）");

                    br = AIBLL.Recognize(_fileName, null, _IdentifyCount);
                    if (br.Success)
                    {
                        AIModel ai = br.Data as AIModel;
                        if (ai != null)
                        {
                            //置信度
                            if (ai.ctg != null)
                            {
                                _AIModel = new AIModel { ctg = new List<string>(), feature = ai.feature, top5 = new List<List<string>>() };
                                var sim_limit = _PM.ai_sim;
                                var sim_diff = _PM.ai_sim_diff;
                                if (_PM.identify_qz == 1 && identify == Enums.IdentifyType.Start)
                                {
                                    //起重识别取相识度一样出来的top5条
                                    sim_limit = _PM.ai_sim_qz;
                                }

                                for (var i = 0; i < ai.top5.Count; i++)
                                {
                                    if (i == 0)
                                    {
                                        if (Convert.ToDecimal(ai.top5[0][0]) >= sim_limit)
                                        {
                                            if (ai.ctg.Count > i)
                                            {
                                                _AIModel.ctg.Add(ai.ctg[i]);
                                            }
                                            _AIModel.top5.Add(ai.top5[i]);
                                        }
                                        else
                                        {
                                            Log.Info($"置信度{ai.top5[0][0]}未达到设置值{sim_limit}");
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        //与第一个的置信度差值在设置范围内才保留
                                        if (Convert.ToDecimal(ai.top5[0][0]) - Convert.ToDecimal(ai.top5[i][0]) <= sim_diff || sim_diff == 0)
                                        {
                                            if (ai.ctg.Count > i)
                                            {
                                                _AIModel.ctg.Add(ai.ctg[i]);
                                            }
                                            _AIModel.top5.Add(ai.top5[i]);
                                        }
                                        else
                                        {
                                            var s = $"{Convert.ToDecimal(ai.top5[0][0]).Digit(3)}-{Convert.ToDecimal(ai.top5[i][0]).Digit(3)}>{sim_diff}";
                                            Log.Info(ai.top5[i][1] + "置信度大于差值 " + s);
                                        }
                                    }
                                }

                                if (_AIModel.ctg.Count == 0)//没有置信度达到的结果不需要进行名称查询
                                {
                                    if (identify == Enums.IdentifyType.Stable)
                                    {
                                        if (_AiItems != null)
                                        {
                                            _AiItems.feature = ai.feature;
                                        }
                                        br.Data = _AiItems ?? new AIResult { feature = ai.feature };
                                    }
                                    else
                                    {
                                        //起重识别
                                        br.Data = new AIResult { feature = ai.feature };
                                    }
                                }
                                else
                                {
                                    // A positive quantity on a lifting run overwrites the shared
                                    // _PM.ai_qz_limit, so the new limit also applies to later
                                    // lifting runs until LoadParameters reads the ini again.
                                    if (quantity > 0 && identify == Enums.IdentifyType.Start)
                                    {
                                        _PM.ai_qz_limit = quantity;//每次识别多少个
                                    }

                                    AIModel aim_top = EntityUtil.Mapper<AIModel, AIModel>(_AIModel);
                                    if (identify == Enums.IdentifyType.Stable && _PM.ai_qz_limit > 0)
                                    {
                                        //用作稳定识别按照切秤后的数量取置信度较高的
                                        aim_top.ctg = aim_top.ctg.Skip(0).Take(_PM.ai_wz_limit).ToList();
                                    }
                                    if (identify == Enums.IdentifyType.Start)
                                    {
                                        //具有销售结果集
                                        _flag_sales = false;

                                        if (_PM.ai_qz_limit > 0)
                                        {
                                            aim_top.ctg = aim_top.ctg.Skip(0).Take(_PM.ai_qz_limit).ToList();
                                        }
                                        _AIModelOne = aim_top;
                                    }
                                    else
                                    {
                                        if ((_IdentifyTwoCount == 1 || _IdentifyTwoCount == 0) && _PM.identify_qz == 0)
                                        {
                                            _AIModelOne = _AIModel;
                                        }
                                        else
                                        {
                                            if ((identify == Enums.IdentifyType.Stable && _PM.identify_qz == 1) || (_IdentifyTwoCount > 0 && _PM.identify_qz == 0))
                                            {
                                                _AIModelTwo = _AIModel;
                                            }
                                        }
                                    }
                                    //查询不展示不学习商品

                                    AIResult ai_goods = SPBLL.GetListByName(aim_top);
                                    if (identify != Enums.IdentifyType.Stable && ai_goods.items.Count == 0)
                                    {
                                        _AiItems?.items?.Clear();
                                    }
                                    else
                                    {
                                        if (identify == Enums.IdentifyType.Stable)
                                        {
                                            //缓存需要用到
                                            if (_AiItems?.items != null)
                                            {
                                                if (_AiItems?.items.Count > 0)//稳定有值则不置空留着缓存给销售时用
                                                {
                                                    if (_IdentifyTwoCount == 1 && _PM.identify_qz == 0)
                                                    {
                                                        //非起重识别时两次说明不是销售识别了而是稳定识别需要置空上次的起重识别值
                                                        _AiItems?.items?.Clear();
                                                    }
                                                    //主要是起重和稳定相同时更新
                                                    ai_goods.items = _AiItems.items.Union(ai_goods.items, new ModelComparerQuery()).ToList();
                                                }
                                            }
                                        }
                                    }

                                    ai_goods.feature = ai.feature;
                                    br.Data = ai_goods;
                                }
                            }
                            else
                            {
                                _AIModel = ai;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Info("Identify=>Exception=>" + ex.Message);
                }
            }).Wait();

            if (br.Success)
            {
                AIResult ai = br.Data as AIResult;
                if (ai != null)
                {
                    if (ai.items.Count > 0)
                    {
                        _AiItems = ai;
                        br.Message.Add("识别成功");
                        StringBuilder sbStr = new StringBuilder();
                        foreach (var t in ai.items)
                        {
                            if (t.name.Contains("♪"))
                            {
                                var name = t.name.Split('♪');
                                if (name.Length > 1)
                                {
                                    t.name = name[1];
                                }
                            }
                            sbStr.Append($"、{t.name}{t.sim.Digit(6)}");
                        }
                        if (sbStr.Length > 0)
                        {
                            sbStr.Remove(0, 1);
                        }
                        Log.Info($"{br.Message.FirstOrDefault()} {sbStr}\r\n");
                    }
                    else
                    {
                        br.Message.Add("识别成功");
                    }
                }
                else
                {
                    br.Message.Add("未识别到商品");
                    Log.Info(br.Message.FirstOrDefault() + "\r\n");
                }
            }

            _IdentifyFinish = true;
            if (_flag_sales)
            {
                _flag_sales = false;
                Log.Info("商品已销售不展示识别结果\r\n");
            }
            else
            {
                dt2 = DateTime.Now;
                // Milliseconds here, seconds in the asynchronous overload.
                var time = (dt2 - dt1).TotalMilliseconds;
                br.Message.Add($"AI识别总用时（毫秒）：{time}");
                AIReceived?.Invoke(br);
            }

            // Also raised through AIReceived above unless a sale was recorded.
            return br;
        }

        /// <summary>推送AI数据 及 初始化电子秤 
        /// 
        /// </summary>
        public void Init()
        {
            // Starts SPBLL.HttpListener on a pool task on every call, before the enable check, so
            // it runs even with identification disabled.
            Task.Run(() =>
            {
                SPBLL.HttpListener();//通道来消息
            });

            Log.Info("初始化串口");
            // With identification disabled, only the port is released and nothing is opened.
            if (_PM.enable_identify == 0)
            {
                if (_SerialPort != null)
                {
                    _SerialPort.Dispose();
                    _SerialPort = null;
                }
                Log.Info("未启用AI识别");
                return;
            }
            // Any previous port is disposed before a new one is opened, possibly on the same name.
            if (_SerialPort != null)
            {
                _SerialPort.Dispose();
                _SerialPort = null;
            }
            Log.Info("获取串口列表");
            var portNames = SerialPort.GetPortNames();//获取所有串口名称

            // Without ports the method ends here, so Register below is not reached.
            if (portNames == null || portNames.Count() <= 0)
            {
                Log.Info("未找到串口");
                return;
            }

            //当参数未选择时选择一个
            if (string.IsNullOrEmpty(_PM.dzc_port))
            {
                // With no configured port, the first reported one is used for this session; the
                // ini is not updated here.
                _PM.dzc_port = portNames.FirstOrDefault();
            }
            else if (portNames.FirstOrDefault(t => t == _PM.dzc_port) == null)
            {
                Log.Info("未找到串口" + _PM.dzc_port);
                return;
            }

            Log.Info("串口初始化");
            // Fixed line settings: 9600 baud, 8 data bits, one stop bit and no parity. A threshold
            // of 16 raises DataReceived only when at least 16 bytes are waiting, the length of one
            // fixed frame.
            _SerialPort = new SerialPort
            {
                PortName = _PM.dzc_port ?? "",//com8
                BaudRate = 9600,
                DataBits = 8,
                StopBits = StopBits.One,
                Parity = Parity.None,
                Encoding = Encoding.GetEncoding("GB2312"),
                Handshake = Handshake.None,
                WriteTimeout = 3000,
                ReadTimeout = 3000,
                ReceivedBytesThreshold = 16
            };
            if (_PM.dzc_pp == "CAS")
            {
                // Six bytes matches the minimum chunk length that the first parsing branch
                // accepts.
                _SerialPort.ReceivedBytesThreshold = 6;
            }

            // A failure to open is only logged; the handler is still attached below, and no data
            // arrives until Init runs again.
            try
            {
                //打开串口之前确保之前开的串口对象被释放掉
                if (!_SerialPort.IsOpen)
                {
                    Log.Info("打开串口");
                    _SerialPort.Open();
                }
            }
            catch (Exception ex)
            {
                Log.Info("Init=>Exception=>" + ex.Message);
            }
            Log.Info("初始化串口返回数据方法");
            // Detaching first keeps the handler from being attached twice to this port object.
            _SerialPort.DataReceived -= SerialPort_DataReceived;
            _SerialPort.DataReceived += SerialPort_DataReceived;
            Log.Info("异步检查注册账号");
            Register();
        }

        /// <summary>
        /// 完成注册
        /// </summary>
        /// <returns></returns>
        private void Register()
        {
            // _Register is set inside the task before the call, so later Init calls skip
            // registration whatever AIBLL.Register returns.
            if (_Register)
            {
                return;
            }
            //成功 Message[1] = SN
            //鉴权结果 Message[2] = 0鉴权成功,-1系统未初始化,-2HASP加密锁错误,
            //-21序列号超过期限,-22序列号不存在,-23未进行过鉴权,无法离线,-24需要联网鉴权激活,-3系统环境有问题，或许是环境冲突或没有管理员权限,
            //-4连接服务器失败,鉴权中心内部错误
            Task.Run(() =>
            {
                _Register = true;
                AIBLL.Register();
            });
        }

        #endregion 方法

        #region Event

        #region identify

        /// <summary>识别按钮事件
        /// 
        /// </summary>
        public void Identify()
        {
            if (_PM.enable_identify == 0)
            {
                var s = "未启用AI识别";
                Log.Info(s);
                using (Messages ms = new Messages(s, true, true))
                {
                    ms.ShowDialog();
                    return;
                }
            }
            var dt = DateTime.Now;
            // Manual re-identification is ignored within 2 s of the previous accepted one.
            // _re_identify_last_time starts at DateTime.MinValue, so the first click always
            // passes.
            if ((dt - _re_identify_last_time).TotalSeconds < 2)
            {
                Log.Info($"上次时间{_re_identify_last_time}-{dt}当前时间操作太频繁则不再[重新识别]");
                return;
            }
            _re_identify_last_time = dt;
            // Runs as an Again identification: the cache is cleared first, the ai_sim threshold
            // applies and no ctg limit is used.
            Identify_Click(Enums.IdentifyType.Again);
        }

        /// <summary>
        /// 添加学习
        /// </summary>
        public void AddOrUpdate(AIResult model)
        {
            // Learning entry point for a sold item. It refuses results without a feature, records
            // the sale, and skips items marked not to learn. Otherwise it reinforces a known
            // product or adds a new one.
            try
            {
                //商品未展示时会为空
                if (model == null || model.feature == null)
                {
                    using (Messages ms = new Messages("未识别到商品", true, true))
                    {
                        ms.ShowDialog();
                        return;
                    }
                }
                if (_PM.enable_identify == 0)
                {
                    Log.Info("未启用AI识别");
                    return;
                }
                if (model == null)
                {
                    Log.Info("无AI学习");
                    return;
                }
                //保存商品用于自动识别
                SPBLL.SaveSale(model?.sales_name);
                // The not-to-learn list is read from the cache under "NotStudyModel" and matched
                // on mc equal to sales_name. A match clears the three cached models and sets no
                // sale flag.
                var goods = CacheUtil.GetCache("NotStudyModel") as List<NotStudyModel>;
                if (goods != null && goods.FirstOrDefault(t => t.mc == model.sales_name) != null)
                {
                    Log.Info($"商品（{model?.sales_name}）设置了不学习\r\n");
                    _AIModel = null;
                    _AIModelOne = null;
                    _AIModelTwo = null;
                    return;
                }

                // Set before learning, so an identification still in progress discards its result
                // at its end.
                _flag_sales = true;
                // Reinforces, and also saves the picture, when sales_name is among the shown items
                // or sales_sim is above 0; otherwise the product is added to the recognizer as
                // new.
                if (model?.items?.FirstOrDefault(t => t.name.Equals(model?.sales_name)) != null || model?.sales_sim > 0)
                {
                    Log.Info("开始AI学习");
                    AIBLL.Reinforce(model);
                    SPBLL.SavePicture(model);
                }
                else
                {
                    Log.Info("开始AI新增");
                    AIBLL.Add(model);
                }
            }
            catch (Exception ex)
            {
                Log.Info("AddOrUpdate=>Exception=>" + ex.Message);
            }
        }

        #endregion identify

        public Form Setting()
        {
            // The parameter form is created once and then reused. Its RefreshParameters event
            // reloads everything, which also reopens the serial port through Init.
            if (frmParameter == null)
            {
                if (!_loadParameter)
                {
                    LoadParameters();
                }
                frmParameter = new FrmParameter();
                frmParameter.RefreshParameters += () =>
                {
                    LoadParameters();
                };
            }

            return frmParameter;
        }

        private FrmParameter frmParameter;

        /// <summary>
        /// 指示AI模块是否已经启用
        /// </summary>
        /// <returns></returns>
        public bool EnableAI()
        {
            // True when the local recognition environment is present: the recognizer's ini, the
            // database config and a Python executable in either checked location. Cloud mode also
            // makes it true. LoadParameters consults it only when enable_identify is missing from
            // the ini.
            if (File.Exists(@"D:\AiLENZ\app\aicy.ini") && File.Exists(@"C:\ProgramData\MySQL\MySQL Server 8.0\my.ini"))
            {
                if (File.Exists(@"C:\Program Files\Python\python.exe") || File.Exists(@"C:\Users\Administrator\AppData\Local\Programs\Python\Python37\python.exe"))
                {
                    return true;
                }
            }

            if (CYAIUtil._IsCYAI) return true;

            return false;
        }

        public void LoadParameters()
        {
            // Full reload, including the scale brand and port, followed by Init.
            LoadParameters(false);
        }

        /// <summary>
        /// 加载参数
        /// </summary>
        /// <param name="com"></param>
        public void LoadParameters(bool com)
        {
            #region 执行软件更新

            // If the component library at the fixed path is older than a fixed timestamp, it is
            // downloaded again from dll_host, or a default host, with a 30 s timeout; a failure is
            // only logged.
            try
            {
                string sPath = @"D:\CYAI\AiLENZCDLL.dll";
                if (File.Exists(sPath))
                {
                    FileInfo fileInfo = new FileInfo(sPath);
                    var shijian = new DateTime(2023, 02, 16, 19, 25, 15);
                    if (fileInfo.LastWriteTime < shijian)
                    {
                        Log.Info("自动更新AiLENZCDLL.dll");
                        var dll_host = ini.GetValue(Global.IniKey, "dll_host");//更新服务器
                        HttpUtil.DownLoad($"http://{(string.IsNullOrEmpty(dll_host) ? "127.0.0.1:89" : dll_host)}/AIDLL/AiLENZCDLL.dll", sPath, null, 30000);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            #endregion 执行软件更新

            Log.Info("刷新参数");
            // Set before reading, so Setting does not load again even if this call throws later.
            _loadParameter = true;
            #region getini

            //固定是吨为单位 连动此项转化公斤:0 转吨:1 转斤:2
            var conver_units = 0;
            // int.TryParse and decimal.TryParse set their out value to 0 when the text does not
            // parse, so a missing or bad entry for keys without a written default reads as 0.
            int.TryParse(ini.GetValue(Global.IniKey, "conver_units"), out conver_units);
            _PM.conver_units = conver_units;
            //当CONVER_UNITS转化斤时生效 500g:1 1公斤=2斤 公斤:2
            var unit = 0;
            int.TryParse(ini.GetValue(Global.IniKey, "unit"), out unit);
            _PM.unit = unit;
            //系统是否启用AI识别
            var enable_identify_text = ini.GetValue(Global.IniKey, "enable_identify");
            // A missing enable_identify is derived from EnableAI and written back, so later loads
            // use the stored value even if the environment changes.
            if (string.IsNullOrEmpty(enable_identify_text))
            {
                //未设置则默认检测是否存在环境存在则启用相反不存在
                if (EnableAI())
                {
                    enable_identify_text = "1";
                }
                else
                {
                    enable_identify_text = "0";
                }

                ini.SetValue(Global.IniKey, "enable_identify", enable_identify_text);
            }
            var enable_identify = 0;
            int.TryParse(enable_identify_text, out enable_identify);
            _PM.enable_identify = enable_identify;
            Log.Info("启用状态：" + (enable_identify == 1 ? "启用" : "未启用"));

            //版本
            ini.SetValue(Global.IniKey, "ai_version", VersionUtil.aiversion);
            Log.Info("版本：" + VersionUtil.aiversion);

            var ai_host = ini.GetValue(Global.IniKey, "ai_host");
            if (string.IsNullOrEmpty(ai_host))
            {
                ai_host = "127.0.0.1:5000";
            }
            // The host is stored in CacheUtil under "ai_host" for other code to read.
            CacheUtil.AddCache("ai_host", ai_host);
            Log.Info("域名：" + ai_host);

            // The keys that follow share one pattern: a missing entry is filled with a default,
            // written back to the ini and parsed into _PM, and an entry that is present but
            // unparsable becomes 0.
            var ai_qz_limit_text = ini.GetValue(Global.IniKey, "ai_qz_limit");
            if (string.IsNullOrEmpty(ai_qz_limit_text))
            {
                ai_qz_limit_text = "2";
                ini.SetValue(Global.IniKey, "ai_qz_limit", ai_qz_limit_text);
            }
            var ai_qz_limit = 0;
            int.TryParse(ai_qz_limit_text, out ai_qz_limit);
            _PM.ai_qz_limit = ai_qz_limit;
            Log.Info($"起重识别取前：{ai_qz_limit}");

            var ai_wz_limit_text = ini.GetValue(Global.IniKey, "ai_wz_limit");
            if (string.IsNullOrEmpty(ai_wz_limit_text))
            {
                ai_wz_limit_text = "3";
                ini.SetValue(Global.IniKey, "ai_wz_limit", ai_wz_limit_text);
            }
            var ai_wz_limit = 0;
            int.TryParse(ai_wz_limit_text, out ai_wz_limit);
            _PM.ai_wz_limit = ai_wz_limit;
            Log.Info($"稳重识别取前：{ai_wz_limit}");

            var ai_sim_text = ini.GetValue(Global.IniKey, "ai_sim");
            if (string.IsNullOrEmpty(ai_sim_text))
            {
                ai_sim_text = "0.70";
                ini.SetValue(Global.IniKey, "ai_sim", ai_sim_text);
            }
            var ai_sim = 0.0M;
            decimal.TryParse(ai_sim_text, out ai_sim);
            _PM.ai_sim = ai_sim;
            Log.Info($"置信度：{ai_sim}");

            var ai_sim_diff_text = ini.GetValue(Global.IniKey, "ai_sim_diff");
            if (string.IsNullOrEmpty(ai_sim_diff_text))
            {
                ai_sim_diff_text = "0.03";
                ini.SetValue(Global.IniKey, "ai_sim_diff", ai_sim_diff_text);
            }
            var ai_sim_diff = 0.0M;
            decimal.TryParse(ai_sim_diff_text, out ai_sim_diff);
            _PM.ai_sim_diff = ai_sim_diff;
            Log.Info($"置信度差值：{ai_sim_diff}");

            var ai_sim_qz_text = ini.GetValue(Global.IniKey, "ai_sim_qz");
            if (string.IsNullOrEmpty(ai_sim_qz_text))
            {
                ai_sim_qz_text = "0.65";
                ini.SetValue(Global.IniKey, "ai_sim_qz", ai_sim_qz_text);
            }
            var ai_sim_qz = 0.0M;
            decimal.TryParse(ai_sim_qz_text, out ai_sim_qz);
            _PM.ai_sim_qz = ai_sim_qz;
            Log.Info($"起重置信度：{ai_sim_qz}");

            var identify_qz_weight_text = ini.GetValue(Global.IniKey, "identify_qz_weight");
            if (string.IsNullOrEmpty(identify_qz_weight_text))
            {
                identify_qz_weight_text = "0.009";
                ini.SetValue(Global.IniKey, "identify_qz_weight", identify_qz_weight_text);
            }
            var identify_qz_weight = 0.009M;
            decimal.TryParse(identify_qz_weight_text, out identify_qz_weight);
            _PM.identify_qz_weight = identify_qz_weight;
            Log.Info($"起重识别值：{identify_qz_weight}");

            var zl_digit_text = ini.GetValue(Global.IniKey, "zl_digit");
            if (string.IsNullOrEmpty(zl_digit_text))
            {
                zl_digit_text = "3";
                ini.SetValue(Global.IniKey, "zl_digit", zl_digit_text);
            }
            var zl_digit = 3;
            int.TryParse(zl_digit_text, out zl_digit);
            _PM.zl_digit = zl_digit;
            Log.Info($"重量小数位：{zl_digit}");

            var return_zero_text = ini.GetValue(Global.IniKey, "return_zero");
            if (string.IsNullOrEmpty(return_zero_text))
            {
                return_zero_text = "0.008";
                ini.SetValue(Global.IniKey, "return_zero", return_zero_text);
            }
            var return_zero = 0.008M;
            decimal.TryParse(return_zero_text, out return_zero);
            _PM.return_zero = return_zero;
            Log.Info($"归零值：{return_zero}");

            var auto_identify_text = ini.GetValue(Global.IniKey, "auto_identify");
            if (string.IsNullOrEmpty(auto_identify_text))
            {
                auto_identify_text = "1";
                ini.SetValue(Global.IniKey, "auto_identify", auto_identify_text);
            }
            var auto_identify = 0;
            int.TryParse(auto_identify_text, out auto_identify);
            _PM.auto_identify = auto_identify;
            Log.Info($"启用自动识别：{auto_identify}");

            var identify_qz_text = ini.GetValue(Global.IniKey, "identify_qz");
            if (string.IsNullOrEmpty(identify_qz_text))
            {
                identify_qz_text = "1";
                ini.SetValue(Global.IniKey, "identify_qz", identify_qz_text);
            }
            var identify_qz = 0;
            int.TryParse(identify_qz_text, out identify_qz);
            _PM.identify_qz = identify_qz;
            Log.Info($"启用起重识别：{identify_qz}");

            //查询和稳定识别没关系
            var search_not_identify = 0;
            // No default is written for search_not_identify or weigh_to_zero; when absent, both
            // read as 0.
            int.TryParse(ini.GetValue(Global.IniKey, "search_not_identify"), out search_not_identify);
            _PM.search_not_identify = search_not_identify;
            Log.Info("手动查询时不自动识别：" + (search_not_identify == 1 ? "启用" : "未启用"));

            var weigh_to_zero = 0;
            int.TryParse(ini.GetValue(Global.IniKey, "weigh_to_zero"), out weigh_to_zero);
            _PM.weigh_to_zero = weigh_to_zero;
            Log.Info("商品称重前未清零禁止销售：" + (weigh_to_zero == 1 ? "启用" : "未启用"));

            var dic = new Dictionary<string, string>();
            // Camera names are collected into a dictionary keyed by name; when none is configured,
            // the first one becomes the camera and is stored.
            FilterInfoCollection cameras = new FilterInfoCollection(FilterCategory.VideoInputDevice);//获取指定类别下的过滤器集合
            if (cameras.Count > 0)//获取指定摄像头时无法判断是否有摄像头
            {
                foreach (FilterInfo dv in cameras)
                {
                    dic.Add(dv.Name, dv.Name);
                }
            }
            var camera = ini.GetValue(Global.IniKey, "camera");
            if (string.IsNullOrEmpty(camera))//摄像头
            {
                if (dic != null && dic.Count > 0)
                {
                    camera = dic.FirstOrDefault().Value;
                    ini.SetValue(Global.IniKey, "camera", camera);
                }
            }
            _PM.camera = camera;
            Log.Info("摄像头：" + camera);

            // With com true, the scale brand and port are left untouched and Init is skipped
            // below, so the open port stays as it is.
            if (!com)
            {
                //当前电子秤品牌
                var dzc_pp = ini.GetValue(Global.IniKey, "dzc_pp");
                if (string.IsNullOrEmpty(dzc_pp))
                {
                    dzc_pp = "JSJASC";
                }
                _PM.dzc_pp = dzc_pp;

                var dzc_port = ini.GetValue(Global.IniKey, "dzc_port");
                // A missing port prefers COM2, then COM1. With neither present, an empty value is
                // written and Init later picks the first available port.
                if (string.IsNullOrEmpty(dzc_port))
                {
                    var portNames = SerialPort.GetPortNames();
                    var temp = new Dictionary<string, string>();
                    if (portNames != null)
                    {
                        // Distinct keeps the dictionary's Add from throwing on a repeated port
                        // name.
                        foreach (var val in portNames.Distinct().ToArray())
                        {
                            temp.Add(val, val);
                        }
                    }
                    if (temp != null && temp.Count > 0)
                    {
                        if (temp.ContainsValue("COM2"))
                        {
                            dzc_port = "COM2";
                        }
                        else if (temp.ContainsValue("COM1"))
                        {
                            dzc_port = "COM1";
                        }
                    }
                    ini.SetValue(Global.IniKey, "dzc_port", dzc_port);
                }
                _PM.dzc_port = dzc_port;
                Log.Info("电子秤端口：" + dzc_port);
            }

            var rect = ini.GetValue(Global.IniKey, "rect");
            if (!string.IsNullOrEmpty(rect))
            {
                // The rectangle is stored as text. Wrapping it in quotes makes Json.NET read a
                // JSON string and convert it to a Rectangle through the type's string converter.
                // Without an entry, _PM.rectangle keeps whatever it held, and a zero width
                // disables cropping.
                _PM.rectangle = JsonConvert.DeserializeObject<Rectangle>($"\"{rect}\"");
            }
            Log.Info("裁剪图片：" + rect);

            #endregion getini

            #region 不学习商品

            Hashtable table = new Hashtable();
            PageParameters pager = new PageParameters
            {
                PageIndex = 0,
                PageSize = 10//取首页开始10条
            };

            // Requests the first page of ten not-to-learn entries with an empty filter table.
            SPBLL.GetPageByNotStudy(pager, table);
            Log.Info("不学习商品配置");

            #endregion 不学习商品

            // Disabled: the port and the shared camera objects are released and Init is skipped.
            if (_PM.enable_identify == 0)
            {
                if (_SerialPort != null)
                {
                    _SerialPort.Dispose();
                    _SerialPort = null;
                }
                if (Global._FilterInfoCollection != null)
                {
                    Global._FilterInfoCollection.Clear();
                    Global._FilterInfoCollection = null;
                }
                if (Global._VideoCaptureDevice != null)
                {
                    Global._VideoCaptureDevice.Stop();
                    Global._VideoCaptureDevice = null;
                }
                Log.Info("未启用AI识别");
                Log.Info("参数刷新完成");
                return;
            }

            if (!com)
            {
                Init();
            }

            Log.Info("参数刷新完成");
        }

        /// <summary>电子秤归零
        /// 
        /// </summary>
        public void Tare()
        {
            try
            {
                Log.Info("去皮");
                // Re-arms lifting identification before sending, so the next lift identifies even
                // without a zero return.
                _WeightZero = true;
                // The command is sent as ASCII bytes; with no port, nothing is written.
                string dzc_data = "<TK>\t";
                byte[] buff = Encoding.ASCII.GetBytes(dzc_data);
                _SerialPort?.Write(buff, 0, buff.Count());
            }
            catch (Exception ex)
            {
                Log.Info("Tare=>Exception=>" + ex.Message);
            }
        }

        /// <summary> ------软件启动初始化AI模块----指定进行初始化的图片文件名称为 Temp.jpg 不需要删除
        /// 
        /// </summary>
        public void RunAiService()
        {
            //默认保留天数
            if (string.IsNullOrEmpty(ini.GetValue(Global.IniKey, "deletesaleday")))
            {
                // Retention defaults are written only when missing, then CYAIBLL.DeleteAI runs on
                // the calling thread.
                ini.SetValue(Global.IniKey, "deletesaleday", "30");
            }
            //默认保留数量
            if (string.IsNullOrEmpty(ini.GetValue(Global.IniKey, "deleteaicount")))
            {
                ini.SetValue(Global.IniKey, "deleteaicount", "20000");
            }
            CYAIBLL.DeleteAI();

            // Cloud mode warms up with one synchronous Recognize(null) call and returns without
            // starting the polling task.
            if (CYAIUtil._IsCYAI)
            {
                BaseResult br = AIBLL.Recognize(null);
                Log.Info("AI识别初始化" + (br.Success ? "成功" : "失败"));
                RecycleUtil.ClearMemory();
                return;
            }

            Task.Run(() =>
            {
                var ai_host = ini.GetValue(Global.IniKey, "ai_host");
                if (string.IsNullOrEmpty(ai_host))
                {
                    ai_host = "127.0.0.1:5000";
                }
                CacheUtil.AddCache("ai_host", ai_host);
                if (!Directory.Exists(Global.AIImageDirectory))
                {
                    Directory.CreateDirectory(Global.AIImageDirectory);
                }
                // The warm-up sends the bytes of a blank 100 by 100 bitmap under the name
                // Temp.jpg.
                string _fileName = Global.AIImageDirectory + "Temp.jpg";
                Bitmap b = new Bitmap(100, 100);
                byte[] bs = StreamUtil.BitmapByte(b);

                // The service list is captured once; Refresh updates the status of the matching
                // entry on each pass.
                ServiceController[] services = ServiceController.GetServices();
                // Up to 1000 checks, 100 ms apart, which is roughly 100 s plus call time. The
                // first successful warm-up raises AIReceived and ends the loop, while failed calls
                // keep retrying.
                for (int i = 1; i <= 1000; i++)
                {
                    Log.Info($"[init]第{i}次检查Apache");
                    var myService = services.FirstOrDefault(service => service.ServiceName == "Apache2.4");
                    if (myService != null)
                    {
                        myService.Refresh();
                        if (myService.Status == ServiceControllerStatus.Running)
                        {
                            Log.Info("[init]Apache运行中开始调用识别");
                            BaseResult br = AIBLL.Recognize(_fileName, bs);
                            if (br.Success)
                            {
                                AIReceived?.Invoke(br);
                                Log.Info("[init]开始调用识别成功");
                                break;
                            }
                            else
                            {
                                Log.Info("[init]调用识别失败");
                            }
                        }
                    }
                    Thread.Sleep(100);
                }
            });
        }

        /// <summary>检查AI模块是否正常
        /// 
        /// </summary>
        public BaseResult CheckAiService()
        {
            // Cloud mode reports success without making a call; otherwise the same blank-image
            // request as the warm-up is made synchronously and its result returned.
            BaseResult br = new BaseResult { Success = true };
            if (CYAIUtil._IsCYAI)
            {
                return br;
            }

            var ai_host = ini.GetValue(Global.IniKey, "ai_host");
            if (string.IsNullOrEmpty(ai_host))
            {
                ai_host = "127.0.0.1:5000";
            }
            CacheUtil.AddCache("ai_host", ai_host);
            if (!Directory.Exists(Global.AIImageDirectory))
            {
                Directory.CreateDirectory(Global.AIImageDirectory);
            }
            string _fileName = Global.AIImageDirectory + "Temp.jpg";
            Bitmap b = new Bitmap(100, 100);
            byte[] bs = StreamUtil.BitmapByte(b);
            br = AIBLL.Recognize(_fileName, bs);

            return br;
        }

        /// <summary>讯飞语音识别 
        /// 
        /// </summary>
        public BaseResult SpeechToText(int x, int y, int w, int h, TextBox text)
        {
            BaseResult br = new BaseResult { Success = true };
            FrmWave frm = new FrmWave
            {
                StartPosition = FormStartPosition.Manual //设置窗口显示位置
            };
            // If CheckDrive fails, its result is returned before the window is placed or shown.
            br = frm.CheckDrive();
            if (!br.Success)
            {
                return br;
            }
            frm.Location = new Point(x, y);
            frm.Size = new Size(w, h);
            // Recognized text clears the box and is typed with SendKeys into the focused control;
            // focusing the box after Show directs those keystrokes to it.
            frm.TransfEvent += delegate (string str)
            {
                text.Text = "";
                SendKeys.Send(str ?? "");
            };

            // Closing raises CallbackReceived with 1.
            frm.FormClosed += delegate (object _o, FormClosedEventArgs _e)
            {
                CallbackReceived?.Invoke(1);
            };

            frm.Show();
            text.Focus();
            return br;
        }

        /// <summary>弹窗手写代替键盘 
        /// 
        /// </summary>
        public BaseResult Handwritten(int x, int y, int w, int h, TextBox text, bool move = false)
        {
            BaseResult br = new BaseResult();
            br.Success = true;
            FrmHandwritten panel = new FrmHandwritten(move);
            panel.StartPosition = FormStartPosition.Manual; //设置窗口显示位置
            // The panel receives the box, is shown top-most and is closed when the box loses
            // focus; CallbackReceived is raised with 2 as it closes.
            panel.TextBox = text;
            panel.Location = new Point(x, y);
            panel.Size = new Size(w, h);
            panel.FormClosing += delegate (object _o, FormClosingEventArgs _e)
            {
                CallbackReceived?.Invoke(2);
            };
            panel.TopMost = true;
            panel.BringToFront();
            panel.Show();
            text.Focus();
            text.LostFocus += delegate (object _o, EventArgs _e)
            {
                panel.Close();
            };
            return br;
        }

        /// <summary>弹窗AI学习 
        /// 
        /// </summary>
        public BaseResult Recognize(string name)
        {
            BaseResult br = new BaseResult();
            br.Success = true;
            if (string.IsNullOrEmpty(name))
            {
                br.Success = false;
                br.Message.Clear();
                br.Message.Add("名称不可为空");
                return br;
            }
            // The reinforcement window is modal and owned by this form; the result is success
            // whatever happens inside it.
            FrmReinforce panel = new FrmReinforce();
            Log.Info("开始对【" + name + "】进行AI学习");
            panel._Query = new GoodsModel
            {
                mc = name
            };
            panel.ShowDialog(this);
            return br;
        }

        /// <summary>删除sku ailenz官方使用
        /// 
        /// </summary>
        public BaseResult DeleteItem(string name)
        {
            // Wraps the single name in a list for CYAIBLL.DeleteSku.
            List<string> skus = new List<string>();
            skus.Add(name);
            return CYAIBLL.DeleteSku(skus, null);
        }

        /// <summary>删除sku
        /// 
        /// </summary>
        public void Delete(string name)
        {
            Log.Info("开始删除【" + name + "】AI数据");
            // Drops the reference to an earlier progress window, so ProgressChanged creates a new
            // one.
            if (bar != null)
            {
                bar = null;
            }
            BackgroundWorker bw = new BackgroundWorker()
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            // DoWork runs on a pool thread; ReportProgress(1) makes ProgressChanged show the
            // progress window, which receives the worker, while AIBLL.Delete runs.
            bw.DoWork += delegate (object _o, DoWorkEventArgs _e)
            {
                if (_e.Cancel)
                {
                    return;
                }
                bw.ReportProgress(1);
                List<string> skus = new List<string>();
                skus.Add(name);
                BaseResult br = AIBLL.Delete(skus, bw);
                _e.Result = br;//返回值
            };
            // Only the first report creates the window; ShowDialog blocks this handler until the
            // window closes.
            bw.ProgressChanged += delegate (object _o, ProgressChangedEventArgs _e)
            {
                if (bar == null)
                {
                    bar = new ProcessBar(bw);
                    bar.ShowDialog(this);
                }
            };
            // Completion clears the reference so a later Delete starts fresh.
            bw.RunWorkerCompleted += delegate (object _o, RunWorkerCompletedEventArgs _e)
            {
                bar = null;
            };
            if (!bw.IsBusy)
            {
                bw.RunWorkerAsync();
            }
        }

        public BaseResult UpdatePicture(string name)
        {
            BaseResult br = new BaseResult();
            br.Success = true;
            if (string.IsNullOrEmpty(name))
            {
                br.Success = false;
                br.Message.Clear();
                br.Message.Add("名称不可为空");
                return br;
            }
            FrmPictures panel = new FrmPictures();
            // The picture window reports a chosen file. A name containing "http" is downloaded,
            // the whole AI image directory is deleted with every earlier image in it, recreated,
            // and the picture saved there under a timestamp name. br.Data receives the final path
            // before ShowDialog returns when the window reports during the dialog.
            panel.CallbackReceived += delegate (string fileName)
            {
                if (fileName.Contains("http"))
                {
                    Bitmap map = StreamUtil.UrlToBitmap(fileName);
                    if (map != null)
                    {
                        var aIImageDirectory = Global.AIImageDirectory;
                        string _fileName = $@"{aIImageDirectory}{DateTime.Now:yyyyMMddHHmmssfff}.jpg";
                        if (Directory.Exists(aIImageDirectory))
                        {
                            Directory.Delete(aIImageDirectory, true);
                        }
                        if (!Directory.Exists(aIImageDirectory))
                        {
                            Directory.CreateDirectory(aIImageDirectory);
                        }
                        fileName = _fileName;
                        map.Save(fileName);
                    }
                }
                br.Data = fileName;
            };
            panel._Query = new GoodsModel
            {
                mc = name
            };
            panel.ShowDialog(this);
            return br;
        }

        public BaseResult CheckRegister(string license)
        {
            BaseResult br = new BaseResult { Success = true };
            try
            {
                //未激活则激活
                br = CYAIBLL.Registration("");
                if (!br.Success && !string.IsNullOrEmpty(license))
                {
                    br = CYAIBLL.ActiveLicense(license);
                }
            }
            catch (Exception ex)
            {
                br.Success = false;
                br.Message.Add(ex.Message);
            }
            return br;
        }

        #endregion Event

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer components, then the form itself.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer

        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Progress window shown during Delete; null when none is open.
        /// </summary>
        private ProcessBar bar;

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            _VideoSourcePlayer = new VideoSourcePlayer();
            SuspendLayout();
            // 
            // _VideoSourcePlayer
            // 
            _VideoSourcePlayer.Dock = DockStyle.Fill;
            _VideoSourcePlayer.Location = new Point(0, 0);
            _VideoSourcePlayer.Margin = new Padding(2, 2, 2, 2);
            _VideoSourcePlayer.Name = "_VideoSourcePlayer";
            _VideoSourcePlayer.Size = new Size(0, 0);
            _VideoSourcePlayer.TabIndex = 0;
            _VideoSourcePlayer.Text = "videoSourcePlayer1";
            _VideoSourcePlayer.VideoSource = null;
            _VideoSourcePlayer.Visible = false;
            // 
            // FrmMain
            // 
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(0, 0);
            Controls.Add(_VideoSourcePlayer);
            FormBorderStyle = FormBorderStyle.None;
            Margin = new Padding(2, 2, 2, 2);
            Name = "FrmMain";
            ShowIcon = false;
            ResumeLayout(false);
        }

        #endregion Windows 窗体设计器生成的代码

        #endregion Designer
    }
}
