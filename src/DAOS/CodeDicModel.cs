/*
 * One CodeDic row as listed by GetAllCodeDic, without its values.
 */
namespace ObviRex.Data.DAOS
{
    public class CodeDicModel
    {
        public int dicid { get; set; }
        public string dicname { get; set; }
        public string display { get; set; }
        public string remark { get; set; }
    }
}
