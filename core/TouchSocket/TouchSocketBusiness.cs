/*
 * Runs the TCP server that the scanners connect to as clients. An endless background loop accepts
 * clients, each client's stream is read line by line on its own task, and every non-blank line
 * goes to Receive after trimming. Receive chooses the business by the sender's IP as configured in
 * AppConfig. RefreshStateEvent reports a client as connected when it arrives and as disconnected
 * when its stream ends or fails.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using HighWayIot.Common;
using HighWayIot.Config;
using HighWayIot.Log4net;
using Talberio.Scada.Business;

namespace HighWayIot.TouchSocket
{
    /// <summary>
    /// 扫码器TCP服务：扫码器为客户端，每行一个条码
    /// </summary>
    public sealed class TouchSocketBusiness
    {
        private static readonly Lazy<TouchSocketBusiness> lazy = new Lazy<TouchSocketBusiness>(() => new TouchSocketBusiness());

        public static TouchSocketBusiness Instance
        {
            get { return lazy.Value; }
        }

        /// <summary>
        /// 扫码器连接状态：客户端IP，是否连接
        /// </summary>
        public delegate void RefreshState(string ip, bool flag);
        public static event RefreshState RefreshStateEvent;

        private AppConfig appConfig = AppConfig.Instance;
        private LogHelper logHelper = LogHelper.Instance;

        private TouchSocketBusiness() { }

        /// <summary>
        /// 在配置的端口上开始监听
        /// </summary>
        public void StartTouchSocket()
        {
            // Listens on all local interfaces, converting the configured port text to a number
            // before use.
            TcpListener listener = new TcpListener(IPAddress.Any, StringChange.Instance.ParseToInt(appConfig.scannerPort));
            listener.Start();
            logHelper.Info("扫码器服务启动，端口" + appConfig.scannerPort);
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    // The per-client task is not awaited, so a scanner that stays connected does
                    // not hold up the acceptance of later ones.
                    _ = Task.Run(() => ReceiveAsync(client));
                }
            });
        }

        private async Task ReceiveAsync(TcpClient client)
        {
            string ip = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
            RefreshStateEvent?.Invoke(ip, true);
            try
            {
                using (client)
                using (StreamReader reader = new StreamReader(client.GetStream()))
                {
                    string line;
                    // ReadLineAsync returns null only when the scanner closes the connection,
                    // which ends the loop normally.
                    while ((line = await reader.ReadLineAsync()) != null)
                    {
                        if (!string.IsNullOrWhiteSpace(line))
                        {
                            Receive(ip, line.Trim());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logHelper.Error("扫码器" + ip + "通讯异常", ex);
            }
            // Reached both after a normal close and after a logged exception, so the state view
            // gets the disconnect in either case.
            RefreshStateEvent?.Invoke(ip, false);
        }

        /// <summary>
        /// 箱壳、内胆扫码器的条码入库，绑定工位的条码交给扫码枪业务
        /// </summary>
        private void Receive(string ip, string code)
        {
            logHelper.Info("扫码器" + ip + "条码:" + code);
            // Runs inside the read loop, so the next line is not read until this business call
            // returns. A code from any other IP is only logged.
            if (ip == appConfig.shellHikRobotIp || ip == appConfig.linerHikRobotIp)
            {
                InStoreBusiness.Instance.InStore(code, ip);
            }
            else if (ip == appConfig.bindingGunIp)
            {
                GunBusiness.Instance.ReceiveCode(code);
            }
        }
    }
}
