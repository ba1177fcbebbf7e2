/*
 * Backs a quantity entry dialog for one production plan: keypad strings arrive through
 * KeypadButtonCommand and are appended to the TransmitAmount text, and ClearTransmitAmount removes
 * its last character. Issuing parses that text, checks stock through JudgmentStock first with the
 * shell material type and store code from AppConfig and then with the liner ones, and only after
 * both pass calls PlanTransmitByProductPlan with the plan's code. Each failure stops with a
 * message box and leaves the entered text in place.
 */
using Talberio.Scada.Business;
using Talberio.Scada.Model.domain;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HighWayIot.Config;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Talberio.Scada.UI.viewModel.AssemblyPlan
{
    public class QuantityIssuedViewModel : ViewModelBase
    {

        /// <summary>
        /// 计划业务
        /// </summary>
        private AssemblyPlanBusiness assemblyPlanBusiness = AssemblyPlanBusiness.Instance;

        /// <summary>
        /// 配置文件
        /// </summary>
        private AppConfig appConfig = AppConfig.Instance;

        /// <summary>
        /// The constructor replaces this default with its argument; a null argument leaves PlanInfo
        /// null, which PlanInfoTransmit reports as a load failure.
        /// </summary>
        private ProductPlanInfo _PlanInfo = new ProductPlanInfo();

        /// <summary>
        /// 数据实体
        /// </summary>
        public ProductPlanInfo PlanInfo
        {
            get { return _PlanInfo; }
            set
            {
                _PlanInfo = value;
                this.RaisePropertyChanged("PlanInfo"); // 通知属性值发生变化
            }
        }

        /// <summary>
        /// Kept as text so keypad input can be appended and trimmed one character at a time; it is
        /// parsed only when issuing.
        /// </summary>
        private string _TransmitAmount = string.Empty;

        /// <summary>
        /// 发行数量
        /// </summary>
        public string TransmitAmount
        {
            get { return _TransmitAmount; }
            set
            {
                _TransmitAmount = value;
                this.RaisePropertyChanged("TransmitAmount"); // 通知属性值发生变化
            }
        }

        public RelayCommand PlanInfoTransmitCommand { get; set; }
        public RelayCommand ClearTransmitAmountCommand { get; set; }
        public RelayCommand<object> KeypadButtonCommand { get; set; }
        public RelayCommand<object> CloseWindowCommand { get; set; }
        public QuantityIssuedViewModel(ProductPlanInfo productPlanInfo)
        {
            PlanInfoTransmitCommand = new RelayCommand(PlanInfoTransmit);
            ClearTransmitAmountCommand = new RelayCommand(ClearTransmitAmount);
            KeypadButtonCommand = new RelayCommand<object>(obj => KeypadButton(obj));
            CloseWindowCommand = new RelayCommand<object>(t => CloseWindow(t));
            PlanInfo = productPlanInfo;
        }

        /// <summary>
        /// 生产计划维护方法
        /// </summary>
        private void PlanInfoTransmit()
        {
            int transmitAmount;
            var productPlanInfo = _PlanInfo;
            if (productPlanInfo != null)
            {
                // int.TryParse rejects empty text and values beyond Int32 range such as
                // '3000000000'; a leading sign is accepted, so '-5' parses, and '0' passes too.
                if (!int.TryParse(_TransmitAmount, out transmitAmount))
                {
                    MessageBox.Show("计划下达失败，发行数量无效", "提示", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    return;
                }

                #region 执行发行前,箱壳仓库物料库存量判断
                // Shell stock is checked before liner stock, so when both are short only the shell
                // message appears.
                var judgmentResult = assemblyPlanBusiness.JudgmentStock(productPlanInfo, transmitAmount, appConfig.shellMaterialType, appConfig.shellStoreCode);
                if (!judgmentResult)
                {
                    MessageBox.Show("计划下达失败，箱壳物料库存不足", "提示", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    return;
                }
                #endregion
                #region 执行发行前,内胆仓库物料库存量判断
                var judgmentLinerResult = assemblyPlanBusiness.JudgmentStock(productPlanInfo, transmitAmount, appConfig.linerMaterialType, appConfig.linerStoreCode);
                if (!judgmentLinerResult)
                {
                    MessageBox.Show("计划下达失败，内胆物料库存不足", "提示", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    return;
                }
                #endregion
            }
            else
            {
                MessageBox.Show("生产计划获取失败，加载为空", "提示", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            // Reached only when parsing and both stock checks pass; a false result shows no
            // message.
            bool isSuccess = assemblyPlanBusiness.PlanTransmitByProductPlan(_PlanInfo.planCode, transmitAmount);
            if (isSuccess)
            {
                MessageBox.Show("执行计划维护成功", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        /// <summary>
        /// 清除输入的文本
        /// </summary>
        private void ClearTransmitAmount()
        {
            // Works as a backspace: '123' becomes '12', and empty text stays empty.
            string text = this._TransmitAmount.ToString();
            if (text.Length > 0)
            {
                TransmitAmount = text.Substring(0, text.Length - 1);
            }
        }

        /// <summary>
        /// 小键盘按钮点击事件
        /// </summary>
        /// <param name="obj">按钮参数</param>
        private async Task KeypadButton(object obj)
        {
            // Task.Run moves the work off the calling thread, but Dispatcher.Invoke runs the
            // append back on the UI thread, where TransmitAmount changes and notifies the view;
            // any exception is caught and dropped.
            await Task.Run(() =>
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        #region 小键盘输入实现
                        string s = obj as string;

                        // A non-string parameter becomes null, and appending null leaves the text
                        // unchanged; pressing '1' then '2' gives '12'.
                        TransmitAmount += s;
                        #endregion
                    });
                }
                catch (Exception)
                {

                }

            });


        }

       
        private void CloseWindow(object parameter)
        {
            // Anything that is not a Window, including null, is ignored.
            Window window = parameter as Window;
            if (window != null)
            {
                window.Close();
            }
        }
    }
}
