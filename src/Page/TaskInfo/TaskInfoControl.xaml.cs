/*
 * Loads the control's markup and sets a newly constructed TaskInfoViewModel as its DataContext,
 * one per control instance.
 */
using Talberio.Scada.UI.viewModel.TaskInfo;
using System.Windows.Controls;

namespace Talberio.Scada.UI.Page.TaskInfo
{
    public partial class TaskInfoControl : UserControl
    {
        public TaskInfoControl()
        {
            InitializeComponent();
            TaskInfoViewModel taskInfoViewModel = new TaskInfoViewModel();
            this.DataContext = taskInfoViewModel;
        }
    }
}
