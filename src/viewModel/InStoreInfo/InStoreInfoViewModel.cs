/*
 * Backs a warehouse in-store screen whose bound properties are refreshed by events subscribed in
 * the constructor. Query and QueryAndRefresh load in-store tasks on a worker thread, filter them
 * by material code or store code, and hand the result to the UI through the dispatcher. Init also
 * runs Query and builds two column series with one shell and one liner stock total per name
 * segment. Log messages go into a capped list that is shown newest first. Work runs on thread-pool
 * threads, so every bound update is marshalled through Application.Current.Dispatcher.
 */
using HighWayIot.Config;
using HighWayIot.Log4net;
using Talberio.Scada.Business;
using Talberio.Scada.Model.domain;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Talberio.Scada.UI.viewModel.InStoreInfo
{
	/// <summary>
	/// 仓库模块视图模型
	/// </summary>
	public class InStoreInfoViewModel : ViewModelBase
	{
		/// <summary>
		/// DeleteTaskInfo calls this with a time of 3000 ms, so its notice closes by itself after
		/// three seconds.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "MessageBoxTimeoutA")]
		public static extern int MessageBoxTimeoutA(IntPtr hWnd, string msg, string Caps, int type, int Id, int time);
		private LogHelper logHelper = LogHelper.Instance;
		/// <summary>
		/// Holds at most 120 log lines, oldest first, and is also the lock object in
		/// PrintMessageToListBox1.
		/// </summary>
		private ObservableCollection<object> listItems = new ObservableCollection<object>();
		/// <summary>
		/// QueryAndRefresh replaces this with a new collection and fills it on the UI thread.
		/// </summary>
		private ObservableCollection<RealTaskInfo> taskItems = new ObservableCollection<RealTaskInfo>();
		private InStoreBusiness inStoreBusiness = InStoreBusiness.Instance;
		private OutStoreBusiness outStoreBusiness = OutStoreBusiness.Instance;
		private InStoreTaskHandle inStoreTaskHandle = InStoreTaskHandle.Instance;
		private AppConfig appConfig = AppConfig.Instance;

		//定义变量
		private string shellMaterialCode = string.Empty;
		private string shellMaterialName = string.Empty;
		private string shellSpaceName = string.Empty;

		private string linerMaterialCode = string.Empty;
		private string linerMaterialName = string.Empty;
		private string linerSpaceName = string.Empty;

		private string alarmMessage = string.Empty;
		private IEnumerable logInfoListBox;
		private string search = string.Empty;
		private IEnumerable instoreTask;
		private ObservableCollection<SysUserInfo> linerInstoreTask;
		/// <summary>
		/// Backing field for MaterialTypeCombox. QueryAndRefresh writes store codes into it
		/// directly, which raises no change notification.
		/// </summary>
		public string materialTypeCombox;
		private SeriesCollection achievement = new SeriesCollection();
		/// <summary>
		/// Parallel to the chart values: entry i names column i in both series Init builds.
		/// </summary>
		private List<string> materialNameList = new List<string>();

		/// <summary>
		/// 构造函数
		/// </summary>
		public InStoreInfoViewModel()
		{
			// 订阅页面刷新事件
			inStoreBusiness.RefreshInStoreTaskEvent += RefreshInStoreTask;
			inStoreBusiness.RefreshScanMateriaCodeEvent += RefreshScanInfo;
			inStoreBusiness.RefreshLogMessageEvent += PrintMessageToListBox1;
			outStoreBusiness.RefreshStoreStockEvent += Init;
			inStoreTaskHandle.SpaceCapacityAlarmEvent += async (storeCode, spaceName) =>
			{
				AlarmMessage = "货道预警：" + spaceName + "库存即将放满请尽快清理库存";
				// The raising thread goes on at once; the alert text is cleared 10 seconds later. A
				// second alarm within that window overwrites the text, and the first delay clears
				// it early.
				await Task.Delay(10000);
				AlarmMessage = string.Empty;
			};
			//添加查询命令处理
			QueryCommand = new RelayCommand(Query);
			ResetCommand = new RelayCommand(Reset);
			// The command parameter is expected to be a task code string.
			DeleteTaskInfoCommand = new RelayCommand<object>((Object obj) => DeleteTaskInfo(obj));
			// The field is set directly, so no notification is raised; "所有" means no store filter.
			this.materialTypeCombox = "所有";
			//初始加载
			Init();
		}

		//先定义数据，通过绑定的方式来实现UI的更新
		public string ShellMaterialCode
		{
			get => shellMaterialCode;
			set
			{
				//赋值
				shellMaterialCode = value;
				RaisePropertyChanged("ShellMaterialCode");
			}
		}

		public string ShellMaterialName
		{
			get => shellMaterialName;
			set
			{
				//赋值
				shellMaterialName = value;
				RaisePropertyChanged("ShellMaterialName");
			}
		}

		public string ShellSpaceName
		{
			get => shellSpaceName;
			set
			{
				//赋值
				shellSpaceName = value;
				RaisePropertyChanged("ShellSpaceName");
			}
		}


		public string LinerMaterialCode
		{
			get => linerMaterialCode;
			set
			{
				//赋值
				linerMaterialCode = value;
				RaisePropertyChanged("LinerMaterialCode");
			}
		}

		public string LinerMaterialName
		{
			get => linerMaterialName;
			set
			{
				//赋值
				linerMaterialName = value;
				RaisePropertyChanged("LinerMaterialName");
			}
		}

		public string LinerSpaceName
		{
			get => linerSpaceName;
			set
			{
				//赋值
				linerSpaceName = value;
				RaisePropertyChanged("LinerSpaceName");
			}
		}

		public string AlarmMessage
		{
			get => alarmMessage;
			set
			{
				//赋值
				alarmMessage = value;
				RaisePropertyChanged("AlarmMessage");
			}
		}

		public IEnumerable LogInfoListBox
		{
			get => logInfoListBox;
			set
			{
				logInfoListBox = value;
				RaisePropertyChanged(() => LogInfoListBox);
			}
		}

		public IEnumerable InstoreTask
		{
			get => instoreTask;
			set
			{
				instoreTask = value;
				RaisePropertyChanged(() => InstoreTask);
			}
		}

		public ObservableCollection<SysUserInfo> LinerInstoreTask
		{
			get => linerInstoreTask;
			set
			{
				linerInstoreTask = value;
				RaisePropertyChanged(() => LinerInstoreTask);
			}
		}

		public string Search
		{
			get => search;
			set
			{
				search = value;
				RaisePropertyChanged(() => Search);
			}
		}
		public string MaterialTypeCombox
		{
			get => materialTypeCombox;
			set
			{
				// Notification is raised only when the value actually changes.
				if (materialTypeCombox != value)
				{
					materialTypeCombox = value;
					RaisePropertyChanged(() => MaterialTypeCombox);
				}
			}
		}
		/// <summary>
		/// VM定义绑定属性
		/// </summary>
		public SeriesCollection Achievement
		{
			get => achievement;
			// Init clears and refills this collection in place rather than assigning a new one.
			set { achievement = value; }
		}
		public List<string> MaterialNameList 
		{ get => materialNameList; 
			set {  materialNameList = value;}
		}
		//定义按钮
		public RelayCommand QueryCommand { get; set; }
		public RelayCommand ResetCommand { get; set; }
		public RelayCommand<object> DeleteTaskInfoCommand { get; set; }

		/// <summary>
		/// 添加PLC日志信息
		/// </summary>
		/// <param name="message"></param>
		private async void PrintMessageToListBox1(string message)
		{
			//仅在有日志输出时刷新绑定
			await Task.Run(() =>
			{
				try
				{
					// Gives lines such as "14:03:07.125 ==> message".
					string logMessage = DateTime.Now.ToString("HH:mm:ss.fff") + " ==> " + message;
					// 仅在有日志输出时刷新绑定
					lock (listItems)
					{
						listItems.Add(logMessage);
						// Drops the oldest lines until 120 remain.
						while (listItems.Count > 120)
						{
							listItems.RemoveAt(0);
						}

						// 预先排序数据  
						var orderedList = listItems.Reverse().ToList();
						// 一次性更新 UI  
						System.Windows.Application.Current.Dispatcher.Invoke(() =>
						{
							LogInfoListBox = orderedList;
						});
					}
				}
				catch (Exception ex)
				{
					logHelper.Error("日志数据绑定异常", ex);
				}
			});

		}

		/// <summary>
		/// 查询
		/// </summary>
		public async void Query()
		{
			// QueryAndRefresh is not awaited, so Query returns before the list is loaded.
			QueryAndRefresh();
		}

		public async void QueryAndRefresh()
		{
			await Task.Run(() =>
			{
				lock (string.Empty)
				{
					try
					{
						// A new collection on each call gives InstoreTask a new reference, so the
						// binding refreshes.
						taskItems = new ObservableCollection<RealTaskInfo>();

						List<RealTaskInfo> realTaskInfos = inStoreBusiness.GetInStoreTask();

						if (realTaskInfos != null)
						{
							// Turns combo labels into store codes. For example, "内胆" becomes
							// appConfig.linerStoreCode and "所有" becomes empty, meaning no store
							// filter. The field keeps the converted value afterwards.
							if (materialTypeCombox == "箱壳")
							{
								materialTypeCombox = appConfig.shellStoreCode;
							}
							else if (materialTypeCombox == "内胆")
							{
								materialTypeCombox = appConfig.linerStoreCode;
							}
							else if (materialTypeCombox == "所有")
							{
								materialTypeCombox = string.Empty;
							}
							try
							{
								// Search wins over the store filter. With search "A1" and the
								// shell store selected, only tasks whose materialCode equals "A1"
								// are kept, whatever their store. With an empty search, storeCode
								// must match unless the filter is empty.
								realTaskInfos = realTaskInfos.Where(x => !string.IsNullOrEmpty(search) ? x.materialCode == search : !string.IsNullOrEmpty(materialTypeCombox) ? x.storeCode == materialTypeCombox : true)
													.ToList();

								// BeginInvoke queues the delegate and does not wait, so the catch
								// below covers only the filtering, not work done in the delegate.
								Application.Current.Dispatcher.BeginInvoke(new Action(() =>
								{
									//clear  
									taskItems.Clear();

									foreach (var taskInfo in realTaskInfos)
									{
										// The task's materialType field is overwritten with the
										// name GetMaterialName returns.
										taskInfo.materialType = inStoreBusiness.GetMaterialName(taskInfo.materialType);
										taskItems.Add(taskInfo);
									}

									InstoreTask = taskItems;
								}));
							}
							catch (Exception ex)
							{
								logHelper.Error("入库任务列表刷新异常", ex);
							}

						}
					}
					catch (Exception ex)
					{
						logHelper.Error("入库任务加载异常", ex);
					}
				}
			});
		}

		/// <summary>
		/// 重置
		/// </summary>
		public void Reset()
		{
			// An empty MaterialTypeCombox behaves like "所有": no store filter.
			Search = string.Empty;
			MaterialTypeCombox = string.Empty;
			Query();
		}

		/// <summary>
		/// 加载数据
		/// </summary>
		/// <returns></returns>
		public async Task Init()
		{
			//初始加载库存
			await Task.Run(() =>
			{
				try
				{
					// Runs its own background task unawaited, so the task list and the chart
					// refresh independently.
					Query();

					ChartValues<int> shellAchievement = new ChartValues<int>()
					{
					};
					ChartValues<int> linerAchievement = new ChartValues<int>()
					{
					};

					List<BaseSpaceInfo> spaceInfos = inStoreBusiness.GetStock();
					// Only shell-store spaces with stock above zero feed the shell series; the
					// next line does the same for the liner store.
					List<BaseSpaceInfo> chartInfos = spaceInfos.Where(x=>x.storeCode == appConfig.shellStoreCode && x.spaceStock > 0).ToList();
					List<BaseSpaceInfo> chartInfos2 = spaceInfos.Where(x => x.storeCode == appConfig.linerStoreCode && x.spaceStock > 0).ToList();
					// Groups by the text between the first two commas of typeNameA and sums the
					// stock. "X,ABC,Y" with 3 and "Z,ABC,W" with 2 give group "ABC" with Count 5.
					// Names without two commas fall into group "", which is skipped below.
					var chartList = chartInfos.GroupBy(m => SubStringByName(m.typeNameA))
									 .Select(g => new { typeNameA = g.Key, Count = g.Sum(m => m.spaceStock), storeCode = g.First().storeCode });

					var chartList2 = chartInfos2.GroupBy(m => SubStringByName(m.typeNameA))
									 .Select(g => new { typeNameA = g.Key, Count = g.Sum(m => m.spaceStock), storeCode = g.First().storeCode });

					//前端数据加载
					Application.Current.Dispatcher.BeginInvoke(new Action(() =>
					{
						Achievement.Clear();
						MaterialNameList.Clear();
						if ((chartList != null && chartList.Count() > 0) || (chartList2 != null && chartList2.Count() > 0))
						{
							// Each shell name adds its shell total and the liner total for the
							// same name, or 0, so both series stay index-aligned with
							// MaterialNameList.
							foreach (var item in chartList)
							{
								if (string.IsNullOrEmpty(item.typeNameA))
								{
									continue;
								}
								MaterialNameList.Add(item.typeNameA);
								shellAchievement.Add(item.Count);

								if (chartList2.FirstOrDefault(x => x.typeNameA == item.typeNameA) != null)
								{
									linerAchievement.Add(chartList2.FirstOrDefault(x => x.typeNameA == item.typeNameA).Count);
								}
								else 
								{ 
									linerAchievement.Add(0); 
								}



							}
							// Then appends names found only in the liner store, with a shell value
							// of 0.
							foreach (var item in chartList2
								)
							{
								if (string.IsNullOrEmpty(item.typeNameA))
								{
									continue;
								}
								// FirstOrDefault returns null for strings when the name is not in
								// the list yet.
								if (MaterialNameList.FirstOrDefault(x => x == item.typeNameA) == null)
								{
									MaterialNameList.Add(item.typeNameA);
									shellAchievement.Add(0);
									linerAchievement.Add(item.Count);
								}
							}
						}
						// The shell series keeps the default fill. The liner series gets RGB (15,
						// 209, 226) so the two are told apart.
						var record1 = new ColumnSeries
						{
							DataLabels = true,
							Title = "箱壳",
							Values = shellAchievement,
							Foreground = Brushes.White
						};
						var record2 = new ColumnSeries
						{
							DataLabels = true,
							Title = "内胆",
							Values = linerAchievement,
							Foreground = Brushes.White,
							Fill = new SolidColorBrush(Color.FromRgb(15, 209, 226)),
						};
						Achievement.Add(record1);
						Achievement.Add(record2);

					}));
				}
				catch (Exception ex)
				{
					// Only the exception message is logged.
					logHelper.Error(ex.Message.ToString());
				}
			});
		}


		/// <summary>
		/// 删除任务
		/// </summary>
		/// <param name="obj"></param>
		private void DeleteTaskInfo(object obj)
		{
			// A parameter that is not a string, or is empty, does nothing.
			string taskCode = obj as string;
			if (!string.IsNullOrEmpty(taskCode))
			{
				bool isDeleted = inStoreBusiness.DeleteTaskInfoByTaskCode(taskCode, true);
				if (isDeleted)
				{
					logHelper.Info("手动删除任务：" + taskCode + "；成功");
					// Type 0 with time 3000 shows a plain prompt that closes after three seconds.
					MessageBoxTimeoutA(IntPtr.Zero, "手动删除任务：" + taskCode + "；成功，3秒后关闭提示", "提示", 0, 0, 3000);

				}
				else
				{
					logHelper.Info("手动删除任务：" + taskCode + "；失败");
					MessageBoxTimeoutA(IntPtr.Zero, "手动删除任务：" + taskCode + "；失败，3秒后关闭提示", "提示", 0, 0, 3000);
				}

				// The task list is reloaded whether the delete succeeded or failed.
				Query();
			}

		}

		/// <summary>
		/// Returns the text between the first and second commas: "a,bc,d" gives "bc", while "a,b",
		/// "abc", null and "" give "".
		/// </summary>
		private string SubStringByName(string name)
		{
			if (string.IsNullOrEmpty(name)) return string.Empty;
			string subStr = string.Empty;
			try
			{
				// 查找第一个和第二个逗号的位置  
				int firstCommaIndex = name.IndexOf(',');
				// If there is no comma, the search starts at index 0 and also returns -1.
				int secondCommaIndex = name.IndexOf(',', firstCommaIndex + 1);

				// 检查逗号是否存在  
				if (firstCommaIndex != -1 && secondCommaIndex != -1)
				{
					// 截取第一个和第二个逗号之间的内容  
					subStr = name.Substring(firstCommaIndex + 1, secondCommaIndex - firstCommaIndex - 1);
				}
			}
			catch (Exception ex)
			{
				logHelper.Error(ex.Message.ToString());
			}
			return subStr;
		}

		/// <summary>
		/// 刷新入库任务
		/// </summary>
		private void RefreshInStoreTask(RealTaskInfo taskInfo, bool isFinsih = false)
		{
			// A finished task changes stock, so Init reloads both the chart and the list. Other
			// updates reload only the task list.
			if (isFinsih)
			{
				Init();
			}
			else
			{
				Query();
			}
		}

		/// <summary>
		/// 刷新扫描数据
		/// </summary>
		private void RefreshScanInfo(string materialCode, string materialName, string spaceName, string materialType)
		{
			// Values matching neither store code leave both panels unchanged.
			if (materialType == appConfig.shellStoreCode)
			{
				ShellMaterialCode = materialCode;
				ShellMaterialName = materialName;
				ShellSpaceName = spaceName;
			}
			else if (materialType == appConfig.linerStoreCode)
			{
				LinerMaterialCode = materialCode;
				LinerMaterialName = materialName;
				LinerSpaceName = spaceName;
			}
		}

	}
}
