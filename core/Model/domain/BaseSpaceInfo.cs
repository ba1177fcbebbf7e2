/*
 * Storage space row holding capacity, current stock, inbound, outbound and unusual flags, and up
 * to three material type slots, A, B and C.
 */
namespace Talberio.Scada.Model.domain
{
    /// <summary>
    /// 货道：objId 即货道在PLC上的编号；标识 0 正常、1 锁定/异常
    /// </summary>
    public class BaseSpaceInfo
    {
        public int objId { get; set; }
        public string storeCode { get; set; }
        public string spaceCode { get; set; }
        public string spaceName { get; set; }
        public int spaceCapacity { get; set; }
        public int spaceStock { get; set; }
        public int inStoreFlag { get; set; }
        public int outStoreFlag { get; set; }
        public int unusualFlag { get; set; }
        /// <summary>
        /// A型号编码
        /// </summary>
        public string materialType { get; set; }
        public string typeNameA { get; set; }
        public string typeCodeB { get; set; }
        public string typeNameB { get; set; }
        public string typeCodeC { get; set; }
        public string typeNameC { get; set; }

        /// <summary>
        /// A、B、C任一型号为该物料
        /// </summary>
        public bool HoldsMaterial(string materialCode)
        {
            // Uses plain string equality against all three slots; a space whose B slot is X and
            // whose C slot is Y holds both X and Y, and a null argument matches any slot left
            // null.
            return materialType == materialCode || typeCodeB == materialCode || typeCodeC == materialCode;
        }
    }
}
