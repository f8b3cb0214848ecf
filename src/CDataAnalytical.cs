/*
 * Declares two static parsers that ignore the given byte list and always return -1.
 */
using System;
using System.Collections.Generic;
using JYProtocol;
using JYMethord;

namespace JYCommon
{
    public static class CDataAnalytical
    {
        public static int Deal_Code(List<Byte> src)
        {
            return -1;
        }

        public static int Deal_CodeOne(List<Byte> src)
        {
            return -1;
        }

    }

}
