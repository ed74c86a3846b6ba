/*
 * Carries four settable values, an integer id and three strings, with no logic of its own.
 */
using MySql.Data.MySqlClient;

namespace ObviRex.Data.DAOS
{
    public class CodeDic
    {        
        public int dicid { get; set; }

        public  string dicname { get; set; }

        public string display { get; set; }

        public string remark { get; set; }

    }



   
}
