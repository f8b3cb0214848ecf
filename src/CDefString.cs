/*
 * Holds the command words that Program.Command passes to SysRun.AddOprParam; of these,
 * Program.Command itself compares only against Init.
 */
namespace JYCommon
{
    /// <summary>
    /// 操作指令字符串；G/T前缀为组、班组指令，去掉前缀即为EquipInfo.WriteDO的指令
    /// </summary>
    public static class CDefString
    {
        public const string Init = "Init";

        public const string opr_open = "OPEN";
        public const string opr_close = "CLOSE";
        public const string opr_dir = "DIR";
        public const string opr_closeone = "CLOSEONE";
        public const string opr_openone = "OPENONE";
        public const string opr_openmore = "OPRMORE";

        /// <summary>
        /// Joining constants gives a constant, so opr_Gopen is GOPEN and removing the first
        /// character restores the base word.
        /// </summary>
        public const string opr_Gopen = "G" + opr_open;
        public const string opr_Gclose = "G" + opr_close;
        public const string opr_Gdir = "G" + opr_dir;
        public const string opr_Gcloseone = "G" + opr_closeone;
        public const string opr_Gopenone = "G" + opr_openone;
        public const string opr_Gopenmore = "G" + opr_openmore;

        /// <summary>
        /// Program.Command reads a team name from the third word only when the command word starts
        /// with T, as in TOPEN 1 TeamA.
        /// </summary>
        public const string opr_Topen = "T" + opr_open;
        public const string opr_Tclose = "T" + opr_close;
        public const string opr_Tdir = "T" + opr_dir;
        public const string opr_Tcloseone = "T" + opr_closeone;
        public const string opr_Topenone = "T" + opr_openone;
        public const string opr_Topenmore = "T" + opr_openmore;
    }
}
