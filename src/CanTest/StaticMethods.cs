/*
 * Collects stateless helpers for the application. They convert hex text to bytes and back, and
 * join two bytes into a big-endian integer. They read and write bit fields inside one byte, and
 * interpolate an integer reading to a fractional position in a lookup table. They also compute a
 * CRC-16 over a byte range, save text through a file dialog, and block the calling thread on a
 * Win32 waitable timer. The only state is the lookup table and the Win32 constants, and no method
 * here changes them, so no call depends on another having run first.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

namespace CanTest
{
    public static class StaticMethods
    {
        /// <summary>
        /// Passed as zero for the security and name arguments of CreateWaitableTimer, which are
        /// declared as int.
        /// </summary>
        public const int NULL = 0;
        /// <summary>
        /// Wake mask for MsgWaitForMultipleObjects, so a posted WM_TIMER message also ends a wait.
        /// </summary>
        public const int QS_TIMER = 0x0010;

        [DllImport("kernel32.dll")]
        public static extern int CreateWaitableTimer(int lpTimerAttributes, bool bManualReset, int lpTimerName);

        /// <summary>
        /// A negative pDueTime is a relative delay in 100-nanosecond units, and lPeriod 0 makes the
        /// timer fire once.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool SetWaitableTimer(int hTimer, ref long pDueTime, int lPeriod,
                                                         int pfnCompletionRoutine, int lpArgToCompletionRoutine, bool fResume);
        //等待定时器
        [DllImport("user32.dll")]
        public static extern bool MsgWaitForMultipleObjects(uint nCount, ref int pHandles, bool bWaitAll,
                                                                 int dwMilliseconds, uint dwWakeMask);
        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(int hObject);

        /// <summary>
        /// Lookup table for CalTemp, running from 1009 down to 108 with no rises. TempIndexCal
        /// depends on this descending order, and CalTemp returns a position in this table.
        /// </summary>
        static float[] tempValueTab = new float[]{
            1009, 1008, 1007, 1007, 1005, 1004, 1003, 1002, 1001, 1000,
            998,  997,  995,  994,  992,  990,  989,  987, 985,  983,
            981,  978,  976,  974,  971,  969,  966,  963, 960,  957,
            954,  951,  947,  944,  940,  936,  933,  929, 924,  920,
            916,  911,  906,  902,  897,  892,  886,  881, 875,  870,
            864,  858,  852,  846,  839,  833,  826,  819, 812,  805,
            798,  791,  783,  776,  768,  760,  752,  745, 736,  728,
            720,  712,  703,  695,  686,  678,  669,  660, 651,  643,
            634,  625,  616,  607,  598,  589,  580,  572, 563,  554,
            545,  536,  527,  518,  510,  501,  492,  484, 475,  467,
            457,  450,  442,  434,  426,  418,  410,  402, 395,  387,
            380,  372,  365,  358,  351,  344,  337,  330, 323,  317,
            310,  304,  298,  292,  286,  280,  274,  268, 263,  257,
            252,  246,  241,  236,  231,  226,  222,  217, 212,  208,
            203,  199,  195,  191,  187,  183,  179,  175, 171,  168,
            164,  161,  157,  154,  151,  148,  145,  142, 139,  136,
            133,  130,  127,  125,  122,  120,  117,  115, 112,  110,
            108
        };

        /// <summary>
        /// Strips spaces, commas and line breaks, then parses each character pair as a hexadecimal
        /// byte. An odd last digit is padded with a space, and a pair that fails to parse stays 0,
        /// so "1A,2" gives {0x1A, 0x00}.
        /// </summary>
        public static byte[] StringToHex(string input)
        {
            // Only spaces, commas, CR and LF are removed. Any other character, such as a tab,
            // stays in and shifts the pairing of the digits after it.
            string a = input.Replace(" ", "");
            a = a.Replace(",", "");
            a = a.Replace("\r", "");
            a = a.Replace("\n", "");
            if (a == null)
            {
                return null;
            }
            if (a.Length % 2 != 0)
            {
                a = a + " ";
            }
            // E.g. "ABC" becomes "ABC " and gives two bytes: 0xAB, then the pair "C ", which fails
            // to parse.
            byte[] array = new byte[a.Length / 2];
            for (int i = 0; i < array.Length; i++)
            {
                try
                {
                    array[i] = Convert.ToByte(a.Substring(i * 2, 2), 16);
                }
                catch
                {
                }
            }
            return array;
        }
        /// <summary>
        /// 保存文本
        /// </summary>
        /// <param name="text"></param>
        public static void SaveText(string text)
        {

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // Starts the dialog in a DataRecord folder under the process's current working
            // directory, which can differ from the executable's folder.
            saveFileDialog.InitialDirectory = Directory.GetCurrentDirectory() + "\\DataRecord";
            saveFileDialog.Filter = "文本文档|*.txt";


            // If the dialog is cancelled, nothing is written and no message is shown.
            if (saveFileDialog.ShowDialog() == true && saveFileDialog.FileName.Length > 0)
            {
                try
                {
                    // FileMode.Create overwrites an existing file. The file is closed even when
                    // the write fails.
                    using (FileStream fs = File.Open(saveFileDialog.FileName, FileMode.Create, FileAccess.Write))
                    {
                        StreamWriter sw = new StreamWriter(fs);
                        // WriteLine appends a line break after the text.
                        sw.WriteLine(text);
                        sw.Flush();
                        sw.Close();
                        fs.Close();
                    }
                    // Shown only after the using block has closed the file.
                    MessageBox.Show("保存成功！");
                }
                catch
                {
                    // Any exception from opening or writing the file lands here, and its details
                    // are dropped.
                    MessageBox.Show("保存失败！");
                }
            }
        }

        /// <summary>
        /// 字节数组转16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string Hex2String(byte[] bytes)
        {
            string returnStr = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each byte becomes two hex digits plus a space, including after the last byte:
                // {0x0A, 0xFF} gives "0A FF ". An empty array gives an empty string.
                returnStr += (bytes[i].ToString("x").PadLeft(2, '0') + " ");
            }
            return returnStr.ToUpper();
        }
        /// <summary>
        /// 返回16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string Hex2NoSpaceString(byte[] bytes)
        {
            string returnStr = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                // Same digits with no separators: {0x0A, 0xFF} gives "0AFF", which StringToHex
                // turns back into the same bytes.
                returnStr += (bytes[i].ToString("x").PadLeft(2, '0'));
            }
            return returnStr.ToUpper();
        }
        /// <summary>
        /// 合并两个字节
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static Int16 byteToInt(byte a, byte b)
        {
            // a is the high byte, and the cast to Int16 wraps around: 0xFF, 0xFE gives 65534,
            // which becomes -2.
            return (Int16)(a * 256 + b);
        }

        public static UInt16 byteToUInt16(byte H, byte L)
        {
            // H is the high byte: 0x12, 0x34 gives 0x1234. The sum never exceeds 65535, so nothing
            // wraps.
            return (UInt16)(H * 256 + L);
        }

        /// <summary>
        /// Returns the fractional table position of adcValue by linear interpolation between the
        /// two neighbouring entries, or -1 when the value is outside the table. For 999,
        /// TempIndexCal gives 9 (1000 at index 9, 998 at index 10), so the result is
        /// (999-1000)/(998-1000)+9 = 9.5.
        /// </summary>
        public static float CalTemp(int adcValue)
        {
            if (TempIndexCal(adcValue) < 0)
                return -1;
            // Here tab[index] >= adcValue > tab[index+1], so the denominator is never zero, even
            // where the table repeats a value.
            int index = TempIndexCal(adcValue);
            return (float)(adcValue - tempValueTab[index]) / (tempValueTab[index + 1] - tempValueTab[index]) + index;
        }

        static int TempIndexCal(int input)
        {
            // Finds the first entry below input and returns the position before it. Input 1009
            // returns 0. Any input above 1009 stops at i = 0 and returns -1. Input of 108 or less
            // finds no smaller entry and also returns -1.
            for (int i = 0; i < tempValueTab.Length; i++)
            {
                if (tempValueTab[i] < input)
                {
                    return i - 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// 获取data中index+1-bitCount开始的bitCount位的数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        /// <param name="bitCount"></param>
        /// <returns></returns>
        public static byte GetByte(byte data, byte index, byte count)
        {
            // index is the highest bit of the field and count is its width, with bit 0 the least
            // significant. E.g. 0xB4 (1011 0100) with index 5 and count 3 shifts right by 3 to
            // 10110, then keeps the low 3 bits, 110 = 6.
            return (byte)((data >> (index + 1 - count)) % (1 << count));
        }

        /// <summary>
        /// 将value写入data中index+1-bitCount开始的bitCount位
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        /// <param name="bitCount"></param>
        /// <returns></returns>
        public static byte SetByte(int value, byte data, byte index, byte count)
        {
            // remain keeps the bits below the field. output keeps the bits above it, adds value in
            // the field's place and shifts back into position. For 0xB4, value 1, index 5, count
            // 3: remain is 4, output is ((2<<3)+1)<<3 = 136, and the result is 140 = 0x8C. value
            // must fit in count bits, or the excess adds into the bits above.
            int remain = data % (1 << (index + 1 - count));
            int output = (((data >> (index + 1)) << count) + value) << (index + 1 - count);
            return (byte)(remain + output);
        }

        /// <summary>
        /// 获取data中index位置的数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static bool TestBit(byte data, byte index) //test_bit(0X08,3) load为true
        {
            // Reads a one-bit field, so index 0 is the least significant bit.
            return StaticMethods.GetByte(data, index, 1) == 1;
        }
        /// <summary>
        /// 将data中index位置改为value
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static byte SetBit(bool value, byte data, byte index)
        {
            // Other bits are kept: SetBit(false, 0x0F, 0) gives 0x0E.
            return StaticMethods.SetByte(value ? 1 : 0, data, index, 1);
        }

        /// <summary>
        /// Processes the first count bytes, least significant bit first, with no final XOR or byte
        /// swap. count 0 returns 0xFFFF, and count must not exceed the array length.
        /// </summary>
        public static ushort CRC_check(byte[] fp_CRC, int count)
	    { 	// the crc generator polynomial : x^16 + x^15 + x^2 + 1 (0xA001)
	        ushort check_sum = 0xffff; 			// initialize check_sum
	        for (ushort i = 0; i < count; i++) 	// caculate checksum for count bytes
	        {
	            check_sum = (ushort)(check_sum ^ fp_CRC[i]);
	            for (int j = 0; j < 8; j++) 		// each byte caculate check 8 times
	            {
	                if ((check_sum & 0x0001) != 0) 	// if the check_sum is odd shift right + 0x0a001
	                {   // this is equivalent to calculate v mod p(x)
	                    check_sum >>= 1; 
	                    check_sum = (ushort)(check_sum ^ 0xa001); // calculate remianer
		            }
		            else 
		                check_sum >>= 1;
	            }
	        }
            return check_sum; 
	    }

        public static void UsDelay(int us)
        {
            // Ten units of 100 ns make one microsecond, so us = 50 gives -500.
            long lDueTime = -10 * us;//设定时间为10*us
            int hTimer = CreateWaitableTimer(NULL, true, NULL);//建立定时器
            // The loop after this waits with no timeout. The Win32 call returns 0 once the timer
            // is signaled, which the bool declaration reads as false and ends the loop. Any other
            // result, such as a queued timer message, repeats the wait.
            SetWaitableTimer(hTimer, ref lDueTime, 0, 0, 0, false);//开启定时器
            while (MsgWaitForMultipleObjects(1, ref hTimer, false, -1, QS_TIMER) != false);
            // Releases the timer handle that was created for this one delay.
            CloseHandle(hTimer);
        }

        public static void MsDelay(int ms)
        {
            // 10000 units of 100 ns make one millisecond, so ms = 20 gives -200000.
            long lDueTime = -10000 * ms;//设定时间为10000*ms
            int hTimer = CreateWaitableTimer(NULL, true, NULL);//建立定时器
            SetWaitableTimer(hTimer, ref lDueTime, 0, 0, 0, false);//开启定时器
            while (MsgWaitForMultipleObjects(1, ref hTimer, false, -1, QS_TIMER) != false);
            CloseHandle(hTimer);
        }
    }
}
