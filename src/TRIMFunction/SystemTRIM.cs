/*
 * Queries and sets the system TRIM setting by running fsutil through cmd.exe with
 * Common_Function's external execution helper.
 */
using System.Windows;

namespace TRIMFunction
{
    class SystemTRIM
    {
        Common.Common_Function common = new Common.Common_Function();

        public bool CmdDetectTrim()
        {
            string ExecuteCommand="cmd.exe";
            string CommandDetectTrim="/c fsutil behavior query DisableDeleteNotify";

            string ansString = common.Call_External_Execution(ExecuteCommand, CommandDetectTrim, "", "");

            int index = common.Find_Index(ansString, "=");
            // Takes the single character two positions past the index that Find_Index gives for
            // "=". For output such as "DisableDeleteNotify = 0", this skips the space and yields
            // the digit. A 0 means deletions are not disabled, so TRIM is reported as on.
            ansString=ansString.Substring(index+2, 1);

            if (ansString == "0")
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        public void TrimSwitch(int flag)
        {
            string ExecuteCommand = "cmd.exe";
            string CommandTrimSwitch = "/c fsutil behavior set DisableDeleteNotify " + flag.ToString( );

            common.Call_External_Execution(ExecuteCommand, CommandTrimSwitch, "", "");
            return;
        }
    }
}
