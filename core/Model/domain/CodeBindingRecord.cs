/*
 * One shell-liner binding: the shell barcode and name, the liner barcode, the binding result text,
 * the record time and a position number.
 */
using System;

namespace Talberio.Scada.Model.domain
{
    /// <summary>
    /// 壳胆绑定记录
    /// </summary>
    public class CodeBindingRecord
    {
        public int objId { get; set; }
        public string BoxCode { get; set; }
        public string BoxName { get; set; }
        public string LinerCode { get; set; }
        public string BindingResult { get; set; }
        public DateTime RecordTime1 { get; set; }
        public int Position1 { get; set; }
    }
}
