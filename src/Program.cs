/*
 * Runs the program as a console loop that reads one command per line until end of input or quit.
 * list prints each device's state; other lines go to Command, which splits them into a command
 * word, an optional team name and integers and picks the SysRun.AddOprParam overload by the count
 * of integers.
 */
using System;
using System.Collections.Generic;
using JYMethord;
using JYModel;

namespace JYCommon
{
    /// <summary>
    /// 程序入口：JYCommon.exe 用户ID，之后每行一条指令（OPEN 3、GOPEN 1、TOPEN 1 TeamA、Init、list、quit）
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            CSystemParam.getInfo();
            // No argument gives user 0; a non-numeric one makes Convert.ToInt32 throw
            // FormatException.
            LoginUser.UserID = args.Length > 0 ? Convert.ToInt32(args[0]) : 0;
            SysRun.InitEvent();
            string line;
            // End of input (null) ends the loop like quit.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim() == "list")
                {
                    // The values are copied into a list first, so later changes to DicEquipInfo do
                    // not disturb this loop.
                    foreach (EquipInfo e in new List<EquipInfo>(SysRun.DicEquipInfo.Values))
                    {
                        Console.WriteLine(e.id + " " + e.model.Name + " online=" + e.Isonline + " onoff=" + e.Isonoff
                            + " value=" + e.nowdata.AIAO + " image=" + e.ReadStateImage());
                    }
                }
                else if (!Command(line))
                {
                    Console.WriteLine("cannot parse: " + line);
                }
            }
        }

        /// <summary>
        /// 指令字 [ID|组ID] [班组] [数值…]，按数值个数选 AddOprParam 的重载
        /// </summary>
        public static bool Command(string line)
        {
            string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
            {
                return true;
            }
            string team = null;
            var n = new List<int>();
            // Every word after the first must be an integer, except the third word of a command
            // starting with T, which becomes the team; OPEN x fails.
            for (int i = 1; i < w.Length; i++)
            {
                int v;
                if (int.TryParse(w[i], out v))
                {
                    n.Add(v);
                }
                else if (i == 2 && w[0].StartsWith("T"))
                {
                    team = w[i];
                }
                else
                {
                    return false;
                }
            }
            string op = w[0];
            // A team name made only of digits is read as a number, so TOPEN 1 5 takes the
            // two-integer branch without a team.
            if (team != null && n.Count == 1)
            {
                SysRun.AddOprParam(op, n[0], team, 0);
            }
            else if (team != null && n.Count == 2)
            {
                SysRun.AddOprParam(op, n[0], team, n[1]);
            }
            else if (team != null && n.Count == 4)
            {
                SysRun.AddOprParam(op, n[0], team, n[1], n[2], n[3]);
            }
            else if (team != null)
            {
                return false;
            }
            else if (n.Count == 0 && op == CDefString.Init)
            {
                SysRun.AddOprParam(op);
            }
            else if (n.Count == 1)
            {
                SysRun.AddOprParam(op, n[0]);
            }
            else if (n.Count == 2)
            {
                SysRun.AddOprParam(op, n[0], n[1]);
            }
            else if (n.Count == 4)
            {
                SysRun.AddOprParam(op, n[0], n[1], n[2], n[3]);
            }
            else
            {
                return false;
            }
            return true;
        }
    }
}
