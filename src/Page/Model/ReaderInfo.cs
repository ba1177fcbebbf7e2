/*
 * Data holder for one reader row, based on ObservableObject; its properties are plain
 * auto-properties that raise no PropertyChanged themselves.
 */
using GalaSoft.MvvmLight;

namespace Talberio.Scada.UI.Page.Model
{
    public class ReaderInfo:ObservableObject
    {
        public int No { get; set; }

        public string ShellCode { get; set; }

        public string LinerCode { get; set; }

        public string BindingResult { get; set; }

        public string RecordTime1 { get; set; }

        public ReaderInfo() 
        { 

        }

    }
}
