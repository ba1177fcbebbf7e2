/*
 * Splits one scanner line into a shell code and a liner code, trims both, and raises the static
 * RefreshMaterialCodeStrEvent with them.
 */
using System;
using HighWayIot.Log4net;

namespace Talberio.Scada.Business
{
    /// <summary>
    /// 壳胆绑定工位扫码枪：一行为“箱壳码,内胆码”
    /// </summary>
    public sealed class GunBusiness
    {
        private static readonly Lazy<GunBusiness> lazy = new Lazy<GunBusiness>(() => new GunBusiness());

        public static GunBusiness Instance
        {
            get { return lazy.Value; }
        }

        public delegate void RefreshMaterialCodeStr(string shellCode, string linerCode);
        /// <summary>
        /// The event is static, so subscribers attach to the type rather than to Instance.
        /// </summary>
        public static event RefreshMaterialCodeStr RefreshMaterialCodeStrEvent;

        private GunBusiness() { }

        public void ReceiveCode(string codeStr)
        {
            string[] codes = codeStr.Split(',');
            // A line without exactly one comma is logged and dropped; "A,B,C" is rejected, while
            // "A," passes with an empty liner code.
            if (codes.Length != 2)
            {
                LogHelper.Instance.Info("绑定工位条码格式不对:" + codeStr);
                return;
            }
            RefreshMaterialCodeStrEvent?.Invoke(codes[0].Trim(), codes[1].Trim());
        }
    }
}
