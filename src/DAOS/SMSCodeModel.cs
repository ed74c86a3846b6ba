/*
 * One stored SMS code per mobile number, read with its generation time by GetSMSCode.
 */
using System;

namespace ObviRex.Data.DAOS
{
    public class SMSCodeModel
    {
        public string Mobile { get; set; }
        public string CODE { get; set; }
        public DateTime GenTime { get; set; }
    }
}
