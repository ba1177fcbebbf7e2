/*
 * Material master row read from BASE_MATERIAL_INFO; the subclass separates shell materials from
 * liner materials.
 */
namespace Talberio.Scada.Model.domain
{
    /// <summary>
    /// 物料：MaterialSubclass 200 箱壳、500 内胆
    /// </summary>
    public class BaseMaterialInfo
    {
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string MaterialSubclass { get; set; }
    }
}
