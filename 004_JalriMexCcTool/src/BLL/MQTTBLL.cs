/*
 * Connects this program to an MQTT broker and turns item-update messages from it into shop item
 * records. Post registers with the backend over signed HTTP, and its Data carries the broker host,
 * credentials and topic that ConnectMqttServer uses to connect and subscribe. Connect creates one
 * client, wires its events and starts Reconnect, a background loop that retries every 30 seconds
 * until the client is connected or _stop is set. Incoming payloads are parsed off the event
 * thread, and only "update_sp" messages are placed on QueueUtil.mqttMsgs. UpdateItems converts a
 * batch of such messages into Tb_Shopsp rows and saves them through AddRang.
 */
using JalriMex.CcTool.IBLL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Utility;
using MQTTnet;
using MQTTnet.Core;
using MQTTnet.Core.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace JalriMex.CcTool.BLL
{
  public class MQTTBLL : Tb_ShopspBLL, IMQTTBLL
  {
    /// <summary>
    /// Only ever set to true, by Post. Reconnect checks it before each attempt and ends its loop,
    /// so later Reconnect calls also stop at once.
    /// </summary>
    bool _stop;//禁止轮询

    public BaseResult Post()
    {
      var resultInfo = new BaseResult();
      try
      {
        string userCode = BaseUtil.ini.GetValue("ESLSETTING", "USERCODE");
        string storesCode = BaseUtil.ini.GetValue("ESLSETTING", "STORESCODE");
        string password = BaseUtil.ini.GetValue("ESLSETTING", "PASSWORD");

        // A missing store code falls back to "1000" for id_shop.
        if (string.IsNullOrEmpty(storesCode))
        {
          storesCode = "1000";
        }

        resultInfo = GetKey();
        if (!resultInfo.Success || resultInfo.Data == null)
        {
          return resultInfo;
        }

        AppIdModel appKeyModel = resultInfo.Data as AppIdModel;
        // The token is the MD5 of the local MAC address, so it identifies this machine to the
        // service.
        var msgtoken = EncryptUtil.Md5(SystemUtil.GetMacLocal());

        var dicPost = new Dictionary<string, string>();
        var dataModel = new
        {
          msgtoken = msgtoken
        };
        dicPost.Add("appid", appKeyModel.AppID);
        dicPost.Add("id_shop", storesCode);
        dicPost.Add("data", JsonConvert.SerializeObject(dataModel, ""));
        dicPost.Add("ts", GetTimeStamp());
        // The signature covers the four entries added before it, so any field added after this
        // line would be sent unsigned.
        dicPost.Add("sign", SignUtil.SignRequest(dicPost, appKeyModel.AppSecret));

        resultInfo = DoPost(Url + ApiUrl.MQTTService_Register, dicPost, false);

        // Only a failure whose first message is non-empty stops polling. A failure with no message
        // leaves _stop false, so Reconnect keeps retrying.
        if (!resultInfo.Success && resultInfo.Message.Any() && !string.IsNullOrEmpty(resultInfo.Message.FirstOrDefault()))
        {
          _stop = true;
          Log.Info("MQTT后台接口异常，停止轮询请求");
          return resultInfo;
        }
      }
      catch (Exception ex)
      {
        resultInfo.Success = false;
        resultInfo.Message.Add("MQTTBLL=>Post=>Exception=>" + ex.Message);
      }
      return resultInfo;
    }

    public void UpdateItems(List<MqttMsg> listMqtt)
    {

      var tb_shopsps = new List<Tb_Shopsp>();
      foreach (var item in listMqtt)
      {
        decimal dj_ls, dj_cx;
        int flag_czfs;
        // Appending "" turns a null field into "", which TryParse reads as 0. A missing or
        // non-positive flag_czfs then becomes 1.
        decimal.TryParse(item.dj_ls + "", out dj_ls);
        decimal.TryParse(item.dj_cx + "", out dj_cx);
        int.TryParse(item.flag_czfs + "", out flag_czfs);
        if (flag_czfs <= 0)
        {
          flag_czfs = 1;
        }
        // Every row gets the id "mqtt". The barcode also serves as plu, and the promotion price
        // and dates go into the dj_tj and rq_tj fields.
        tb_shopsps.Add(new Tb_Shopsp()
        {
          id = "mqtt",
          barcode = item.barcode,
          bm = item.bm,
          dj_ls = dj_ls,
          dw = item.dw,
          mc = item.mc,
          dj_tj = dj_cx,
          rq_tj_b = item.cx_start + "",
          rq_tj_e = item.cx_end + "",
          flag_czfs = (byte)flag_czfs,
          plu = item.barcode,
          rq_create = item.rq_edit + ""
        });
      }

      Log.Info("接收到MQTT更新商品信息");
      //支持更新单条商品
      AddRang(tb_shopsps, true, false);
    }

    public void Connect()
    {
      ConnectMqttServerAsync();
    }

    /// <summary>
    /// This is async void, so callers cannot await it. A completed disconnect raises Disconnected,
    /// which may restart Reconnect.
    /// </summary>
    public async void DisconnectAsync()
    {
      if (mqtt != null)
      {
        await mqtt?.DisconnectAsync();
      }
    }

    MqttClient mqtt;

    private void ConnectMqttServerAsync()
    {
      // Handlers are attached only when the client is first created, so repeated Connect calls do
      // not attach them twice. Each call still starts a Reconnect loop.
      if (mqtt == null)
      {
        mqtt = new MqttClientFactory().CreateMqttClient() as MqttClient;

        mqtt.ApplicationMessageReceived += MqttClient_ApplicationMessageReceived;
        mqtt.Connected += MqttClient_Connected;
        mqtt.Disconnected += MqttClient_Disconnected;
      }
      Reconnect();
    }
    private void Reconnect()
    {
      // The loop sleeps 30 s after every attempt, including a successful one, and only then sees
      // IsConnected and exits.
      Task.Run(async () =>
      {
        while (mqtt == null || !mqtt.IsConnected)
        {
          if (_stop)
          {
            break;
          }
          await ConnectMqttServer();
          Thread.Sleep(30000);
        }
      });
    }

    /// <summary>
    /// MQTT连接
    /// </summary>
    private async Task ConnectMqttServer()
    {
      
      try
      {
        // Post does a synchronous HTTP request, so it runs on a pool thread.
        var resultInfo = await Task.Run(() =>
        {
          return Post();
        });

        if (resultInfo.Success)
        {
          var t = new
          {
            mqtthost = "",
            client_id = "",
            username = "",
            password = "",
            productKey = "",
            productSecret = "",
            topic = ""
          };
          // Data is matched against the anonymous template. Fields missing from it stay "", and a
          // null Data is parsed as "".
          t = JsonConvert.DeserializeAnonymousType(resultInfo.Data?.ToString() ?? "", t);

          var options = new MqttClientTcpOptions
          {
            Server = t.mqtthost,
            ClientId = t.client_id,
            UserName = t.username,
            Password = t.password,
            CleanSession = false,
          };
          await mqtt.ConnectAsync(options);

          // Without a connection the method returns without subscribing, and the Reconnect loop
          // tries again.
          if (!mqtt.IsConnected)
          {
            return;
          }
          // The broker only delivers to a subscriber: subscribe to the topic registration returned.
          await mqtt.SubscribeAsync(t.topic);
           
        }
      }
      catch (Exception ex)
      {
        Log.Info("MQTT=>Connection failed=>" + ex.Message);
      }
    }

    private void MqttClient_Connected(object sender, EventArgs e)
    {
      Log.Info("MQTT=>Connected");
    }
    private void MqttClient_Disconnected(object sender, EventArgs e)
    {
      Log.Info("MQTT=>Disconnected");
      // Reconnection happens only while the MQTT setting in ESLSETTING is "1".
      if (BaseUtil.ini.GetValue("ESLSETTING", "MQTT") == "1")
      {
        Reconnect();
      }
    }
    private void MqttClient_ApplicationMessageReceived(object sender, MqttApplicationMessageReceivedEventArgs e)
    {
      string json = Encoding.UTF8.GetString(e.ApplicationMessage.Payload);
      Log.Info("MQTT==>" + json);
      UpdateDb(json);
    }

    private void UpdateDb(string json)
    {
      // Parsing runs on a task so the receive handler returns quickly. A null result or bad JSON
      // throws inside the try and is only logged.
      Task.Run(() =>
      {
        try
        {
          var mqttMsg = JsonConvert.DeserializeObject<MqttMsg>(json, false);

          if (mqttMsg.action != "update_sp")
            return;

          QueueUtil.mqttMsgs.Enqueue(mqttMsg);
        }
        catch (Exception mqttEx)
        {
          Log.Info(mqttEx.Message);

        }
      });
    }
  }
}
